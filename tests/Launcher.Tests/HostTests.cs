/*
 * Integration tests that build the full service graph through TestHost against the backend stub.
 * One resolves every registration and runs the hosted services around a product fetch. One
 * launches a product installed without a licence. One switches backend and downloader to mock mode
 * and deploys a shipped package.
 */
using Launcher.Core.License;
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Launcher.Tests;

public class HostTests
{
    [Fact]
    public async Task Every_registered_service_resolves_and_the_hosted_services_start()
    {
        using var host = new TestHost();

        // Open generic definitions are skipped because GetServices cannot resolve them. Distinct
        // stops a type with several registrations from being resolved once per registration, since
        // GetServices already returns every implementation of it.
        foreach (var type in host.Services.Select(d => d.ServiceType).Where(t => !t.IsGenericTypeDefinition).Distinct())
        {
            // Every implementation registered for the type must resolve to a non-null instance, so
            // a factory that returns null fails the test here.
            Assert.All(host.Host.Services.GetServices(type), Assert.NotNull);
        }

        await host.Host.StartAsync();
        // The runtime class names are collected because the assertion checks concrete
        // implementations, and every entry is registered as IHostedService.
        var hosted = host.Host.Services.GetServices<IHostedService>().Select(s => s.GetType().Name).ToList();
        await host.Get<ProductModelManager>().FetchAsync();
        // Waits until the cache folder for cell-lab holds exactly two screenshot_*.png files, so
        // the background caching that follows the fetch has ended before StopAsync.
        await DeploymentTests.WaitUntil(() => Directory.Exists(host.PathOf("Cache/cell-lab")) &&
                                              Directory.GetFiles(host.PathOf("Cache/cell-lab"), "screenshot_*.png").Length == 2);
        await host.Host.StopAsync();

        // The started hosted services must include these three names; any others registered do not
        // fail the check.
        Assert.Superset(new HashSet<string> { "ProductAssetMediator", "RegistrationWorker", "LicensePollingService" }, hosted.ToHashSet());
    }

    [Fact]
    public async Task Launch_of_an_installed_product_is_refused_at_the_licence_check()
    {
        using var host = new TestHost();
        var remoteInfo = await host.RemoteInfoAsync("cell-lab");
        await host.DeployAsync(m => m.Enqueue(host.PathOf("CellLab"), remoteInfo));
        var launch = host.Get<ProductLaunchService>();

        // The launch result is disposable, so it is released when the test ends.
        using var result = await launch.Launch("cell-lab");

        // The product was deployed but no file was written under Licenses, so the licence check
        // fails with FileNotFound.
        Assert.Equal(ProductLaunchStatus.InvalidLicense, result.Status);
        Assert.Equal(LicenseValidationStatus.FileNotFound, result.LicenseValidationResult.Status);
        Assert.True(result.Status.IsError());
        // A code that was never deployed is refused with InfoNotFound rather than reaching the
        // licence check.
        Assert.Equal(ProductLaunchStatus.InfoNotFound, (await launch.Launch("animal-atlas")).Status);
    }

    [Fact]
    public async Task Mock_mode_reads_the_catalog_and_packages_shipped_under_mock()
    {
        // A relative path resolves against the working directory, not Root, so TestHost.Dispose
        // does not remove it; it is deleted by hand below.
        var cache = $"cache-{Guid.NewGuid():N}"; // relative, as in the shipped settings
        using var host = new TestHost(new()
        {
            ["Backend:Mode"] = "Mock",
            ["ProductBackend:DownloaderMode"] = "Mock",
            ["ProductStorage:CacheRootPath"] = cache,
        });
        Directory.CreateDirectory(host.PathOf("Downloads"));
        // Seeds the downloads folder with the shipped zip before the deployment runs.
        File.Copy("mock/packages/mock-zoo-1.0.0.zip", host.PathOf("Downloads/mock-zoo-1.0.0.zip"));

        var remoteInfos = await host.Get<Core.Product.Repositories.IProductRemoteInfoRepository>().FetchAllAsync();
        // The codes are sorted so the check does not depend on catalog order.
        Assert.Equal(["mock-garden", "mock-zoo"], remoteInfos.Select(r => r.Code).Order());
        var (download, installation, _) = await host.DeployAsync(m => m.Enqueue(host.PathOf("MockZoo"), remoteInfos.Single(r => r.Code == "mock-zoo")));

        Assert.Equal((ProductDownloadStatus.Succeeded, ProductInstallationStatus.Succeeded), (download, installation));
        Assert.True(File.Exists(host.PathOf("MockZoo/MockZoo.exe")));
        File.Copy("mock/images/placeholder.png", host.PathOf("icon.PNG"));
        // The with-expression swaps the icon URL for the local file with an upper-case extension,
        // which the assertion below expects to be kept.
        await host.Get<Core.Product.IProductAssetStore>().CacheAsync(remoteInfos.Single(r => r.Code == "mock-zoo") with { IconUrl = host.PathOf("icon.PNG") });
        var assets = Assert.Single(await host.Get<Core.Product.Repositories.IProductInstalledInfoRepository>().CollectAllAsync()).Assets.Value;
        // Deleting the cache before the assertions means a failing assertion cannot leave it
        // behind.
        Directory.Delete(cache, true);
        Assert.EndsWith("icon.PNG", assets.IconPath);
        Assert.Equal(2, assets.ScreenshotPaths.Count);
    }
}
