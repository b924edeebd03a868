/*
 * Fixture that starts the backend stub and a generic host sharing one temporary root. It offers
 * helpers to resolve services, build paths under the root, look up remote info and await a single
 * deployment. Configuration is layered: shipped JSON first, then the fixed URL and storage paths,
 * then the caller's overrides, so a test's dictionary wins on any key. Dispose stops the host
 * before the stub, then removes the root.
 */
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using BackendStub;
using Launcher.Core;
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Repositories;
using Launcher.Core.Product.Services;
using Launcher.Infrastructure;
using Launcher.Security;
using Launcher.Shared.Contracts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Launcher.Tests;

/// <summary>
/// The services as Program joins them (AddCore, AddSecurity, AddInfrastructure with the shipped
/// appsettings.json), with the storage paths in a temporary folder and Backend:BaseUrl on the
/// backend stand-in, started on a free loopback port.
/// </summary>
public sealed class TestHost : IDisposable
{
    /// <summary>
    /// Each instance gets its own uniquely named folder, so tests running together do not share
    /// storage.
    /// </summary>
    public readonly string Root = Directory.CreateTempSubdirectory("launcher-tests-").FullName;
    public readonly BackendServer Backend;
    public readonly IHost Host;
    /// <summary>
    /// Kept so tests can enumerate the registrations themselves, not just resolve them.
    /// </summary>
    public readonly IServiceCollection Services;

    public TestHost(Dictionary<string, string?>? settings = null, SelfVersionInfoDto? selfVersion = null, bool app = false)
    {
        // Port 0 lets the OS choose a free loopback port. The listener is stopped at once so the
        // stub can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        listener.Stop();
        // Without a given self version, the stub reports a default one whose setup URL points at
        // the stub itself.
        Backend = new BackendServer(new StubSettings(url, "products", "build_manifest.json",
            selfVersion ?? new SelfVersionInfoDto("1.1.0", "0.1.0", url + "setup.exe")), AppContext.BaseDirectory);
        Backend.Start();

        var builder = Microsoft.Extensions.Hosting.Host.CreateApplicationBuilder();
        // Later sources override earlier ones for the same key.
        builder.Configuration.AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["Backend:BaseUrl"] = url,
                ["ProductStorage:InstallManifestsPath"] = Path.Combine(Root, "installations.json"),
                ["ProductStorage:DownloadsRootPath"] = Path.Combine(Root, "Downloads"),
                ["ProductStorage:CacheRootPath"] = Path.Combine(Root, "Cache"),
                ["LicenseStorage:PrimaryStoragePath"] = Path.Combine(Root, "Licenses"),
            })
            .AddInMemoryCollection(settings ?? []);
        builder.Services.AddCore().AddSecurity(builder.Configuration).AddInfrastructure(builder.Configuration);
        // The app registrations are added only on request, on top of the core, security and
        // infrastructure services.
        if (app)
        {
            Launcher.App.DependencyInjection.AddApp(builder.Services);
        }
        Services = builder.Services;
        Host = builder.Build();
    }

    public T Get<T>() where T : notnull => Host.Services.GetRequiredService<T>();

    public string PathOf(string name) => Path.Combine(Root, name);

    public async Task<ProductRemoteInfo> RemoteInfoAsync(string code) =>
        (await Get<IProductRemoteInfoRepository>().FetchAllAsync()).Single(r => r.Code == code);

    /// <summary>
    /// Runs one deployment through ProductDeploymentManager and returns its handle as it finished.
    /// </summary>
    public async Task<(ProductDownloadStatus Download, ProductInstallationStatus Installation, ProductInstallationHandle Handle)> DeployAsync(
        Func<ProductDeploymentManager, ProductDeploymentHandle> enqueue)
    {
        var manager = Get<ProductDeploymentManager>();
        // The subscription is made before enqueuing, so a deployment that finishes quickly is
        // still seen. FirstAsync takes only the first finished deployment, and Timeout fails the
        // await with a TimeoutException after 30 seconds.
        var finished = manager.DeploymentFinished
            .Select(h => (h.Download.Status.Value, h.Installation.Status.Value, h.Installation))
            .FirstAsync().Timeout(TimeSpan.FromSeconds(30)).ToTask();
        // The handle returned by the enqueue delegate is not needed; the result comes from
        // DeploymentFinished.
        enqueue(manager);
        return await finished;
    }

    public void Dispose()
    {
        // The host is disposed first, so its services stop before the stub they call goes away.
        Host.Dispose();
        Backend.Dispose();
        // Background work (asset caching) may still be writing for a moment after the host stops.
        for (var attempt = 0; Directory.Exists(Root); attempt++)
        {
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException) when (attempt < 20)
            {
                Thread.Sleep(50);
            }
        }
    }
}
