/*
 * Exercises product deployment through TestHost. ProductDeploymentManager queues a download,
 * checks its checksum, validates the destination, extracts the package, resolves the folder
 * against the expected product code and records it in the installed-info repository. DeployAsync
 * hands back the final download status, the installation status and the deployment handle, whose
 * results explain failures. Each test checks what stays on disk afterwards, including that the
 * Downloads folder ends empty. WaitUntil, used here and by AppTests, polls state that other
 * threads update.
 */
using System.Reactive.Linq;
using System.Text.Json;
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Repositories;
using Launcher.Core.Product.Services;
using Launcher.Infrastructure.Product.Deployment;
using Semver;

namespace Launcher.Tests;

public class DeploymentTests
{
    [Fact]
    public async Task Install_downloads_verifies_extracts_and_records_the_product()
    {
        using var host = new TestHost();
        var remoteInfo = await host.RemoteInfoAsync("animal-atlas");
        var destination = host.PathOf("AnimalAtlas");

        var statuses = new List<ProductInstallationStatus>();

        var (download, installation, handle) = await host.DeployAsync(m =>
        {
            var deployment = m.Enqueue(destination, remoteInfo);
            // Subscribing before the deployment runs captures every step, starting from Idle.
            deployment.Installation.Status.Subscribe(statuses.Add);
            return deployment;
        });

        Assert.Equal(ProductDownloadStatus.Succeeded, download);
        Assert.Equal(ProductInstallationStatus.Succeeded, installation);
        Assert.Equal([ProductInstallationStatus.Idle, ProductInstallationStatus.Preparing, ProductInstallationStatus.Installing,
            ProductInstallationStatus.Finalizing, ProductInstallationStatus.Succeeded], statuses);
        Assert.True(File.Exists(Path.Combine(destination, "AnimalAtlas.exe")));
        var installed = Assert.Single(await host.Get<IProductInstalledInfoRepository>().CollectAllAsync());
        Assert.Equal(("animal-atlas", "AnimalAtlas", "1.2.0"), (installed.Code, installed.Name, installed.Version.ToString()));
        // The handle's Result is the same manifest the repository records.
        Assert.Equal(installed.Manifest, handle.Result);
        // The downloaded package is deleted once it has been extracted.
        Assert.Empty(Directory.GetFiles(host.PathOf("Downloads")));
    }

    [Fact]
    public async Task Wrong_checksum_stops_before_installing_and_drops_the_package()
    {
        using var host = new TestHost();
        // A checksum that cannot match the package fails the download, so installation never
        // leaves Idle and no destination folder is made.
        var remoteInfo = await host.RemoteInfoAsync("animal-atlas") with { Checksum = "00FF" };

        var (download, installation, _) = await host.DeployAsync(m => m.Enqueue(host.PathOf("AnimalAtlas"), remoteInfo));

        Assert.Equal(ProductDownloadStatus.WrongChecksum, download);
        Assert.Equal(ProductInstallationStatus.Idle, installation);
        Assert.False(Directory.Exists(host.PathOf("AnimalAtlas")));
        Assert.Empty(Directory.GetFiles(host.PathOf("Downloads")));
    }

    [Fact]
    public async Task Build_manifest_of_another_product_is_unresolved_and_removed()
    {
        using var host = new TestHost();
        // The package belongs to animal-atlas but the expected code is cell-lab, so resolving the
        // extracted folder fails with WrongCode and the folder is removed again.
        var remoteInfo = await host.RemoteInfoAsync("animal-atlas") with { Code = "cell-lab" };

        var (_, installation, handle) = await host.DeployAsync(m => m.Enqueue(host.PathOf("Wrong"), remoteInfo));

        Assert.Equal(ProductInstallationStatus.Unresolved, installation);
        Assert.Equal(ProductInstallationResolveStatus.WrongCode, handle.ResolveResult.Status);
        Assert.False(Directory.Exists(host.PathOf("Wrong")));
        Assert.Empty(await host.Get<IProductInstalledInfoRepository>().CollectAllAsync());
    }

    /// <summary>
    /// Each bad path is caught after the download succeeds and before anything is extracted; the
    /// user's file in NotEmpty is left in place.
    /// </summary>
    [Theory]
    [InlineData("", ProductDestPathValidationStatus.PathEmpty)]
    [InlineData("relative/AnimalAtlas", ProductDestPathValidationStatus.PathNotFullyQualified)]
    [InlineData("NotEmpty", ProductDestPathValidationStatus.DirectoryNotEmpty)]
    public async Task Bad_destination_is_refused_before_extracting(string destination, ProductDestPathValidationStatus expected)
    {
        using var host = new TestHost();
        Directory.CreateDirectory(host.PathOf("NotEmpty"));
        File.WriteAllText(host.PathOf("NotEmpty/keep.txt"), "user file");
        // Only NotEmpty is turned into a full path; the empty and relative cases are passed as
        // written.
        var path = destination == "NotEmpty" ? host.PathOf(destination) : destination;
        var remoteInfo = await host.RemoteInfoAsync("cell-lab");

        var (download, installation, handle) = await host.DeployAsync(m => m.Enqueue(path, remoteInfo));

        Assert.Equal(ProductDownloadStatus.Succeeded, download);
        Assert.Equal(ProductInstallationStatus.PathInvalid, installation);
        Assert.Equal(expected, handle.PathValidationResult.Status);
        Assert.True(File.Exists(host.PathOf("NotEmpty/keep.txt")));
    }

    [Fact]
    public async Task Cancel_stops_the_download_and_removes_its_partial_file()
    {
        // At 100 bytes per second the download is still running when its partial file appears.
        using var host = new TestHost(new() { ["ProductBackend:MaximumBytesPerSecond"] = "100" });
        var remoteInfo = await host.RemoteInfoAsync("green-house");
        var manager = host.Get<ProductDeploymentManager>();

        var result = host.DeployAsync(m => m.Enqueue(host.PathOf("GreenHouse"), remoteInfo));
        await WaitUntil(() => Directory.Exists(host.PathOf("Downloads")) && Directory.GetFiles(host.PathOf("Downloads")).Length > 0);
        // Cancel returns true because a deployment for green-house is queued.
        Assert.True(manager.Cancel("green-house"));
        var (download, _, _) = await result;

        Assert.Equal(ProductDownloadStatus.Cancelled, download);
        // The partial file is removed after the result arrives, so its deletion is polled.
        await WaitUntil(() => Directory.GetFiles(host.PathOf("Downloads")).Length == 0);
        Assert.False(Directory.Exists(host.PathOf("GreenHouse")));
        Assert.Empty(await host.Get<IProductInstalledInfoRepository>().CollectAllAsync());
    }

    [Fact]
    public async Task Update_extracts_the_newer_version_in_place()
    {
        using var host = new TestHost();
        var remoteInfo = await host.RemoteInfoAsync("animal-atlas");
        var destination = host.PathOf("AnimalAtlas");
        var (_, _, installed) = await host.DeployAsync(m => m.Enqueue(destination, remoteInfo));
        var manifest = installed.Result;
        File.WriteAllText(Path.Combine(destination, "build_manifest.json"),
            JsonSerializer.Serialize(new ProductBuildManifest("animal-atlas", "1.0.0")));
        var old = Assert.Single(await host.Get<IProductInstalledInfoRepository>().CollectAllAsync());
        // Rewriting the manifest to 1.0.0 makes the installed copy older than the remote 1.2.0, so
        // it is offered as a soft update.
        Assert.Equal(ProductUpdateMode.Soft, old.DefineMode(remoteInfo));
        using var cancel = new CancellationTokenSource();
        var downloader = host.Get<IProductDownloader>();
        // Pausing the downloader holds the update back until the Preparing subscription exists, so
        // the cancel fires on that step instead of after it has passed.
        downloader.Pause();
        var (_, cancelled, _) = await host.DeployAsync(m =>
        {
            var deployment = m.Enqueue(manifest, remoteInfo, cancel.Token);
            deployment.Installation.Status.Where(s => s == ProductInstallationStatus.Preparing).Subscribe(_ => cancel.Cancel());
            downloader.Resume();
            return deployment;
        });
        // Cancelling while preparing leaves the old files and the single record untouched.
        Assert.Equal(ProductInstallationStatus.Cancelled, cancelled);
        Assert.True(File.Exists(Path.Combine(destination, "AnimalAtlas.exe")));
        Assert.Single(await host.Get<IProductInstalledInfoRepository>().CollectAllAsync());

        // Deploying with the installed manifest updates that folder in place instead of taking a
        // new destination.
        var (_, installation, _) = await host.DeployAsync(m => m.Enqueue(manifest, remoteInfo));

        Assert.Equal(ProductInstallationStatus.Succeeded, installation);
        var updated = Assert.Single(await host.Get<IProductInstalledInfoRepository>().CollectAllAsync());
        Assert.Equal(SemVersion.Parse("1.2.0"), updated.Version);
        Assert.Equal(destination, updated.Manifest.RootPath);
    }

    [Fact]
    public async Task Uninstall_removes_the_folder_and_the_record()
    {
        using var host = new TestHost();
        var remoteInfo = await host.RemoteInfoAsync("cell-lab");
        var (_, _, handle) = await host.DeployAsync(m => m.Enqueue(host.PathOf("CellLab"), remoteInfo));
        var uninstalled = new List<string>();
        var installer = host.Get<IProductInstaller>();
        // Uninstalled publishes the code of each product removed.
        using var _ = installer.Uninstalled.Subscribe(uninstalled.Add);

        await installer.UninstallAsync("cell-lab", handle.Result);

        Assert.False(Directory.Exists(host.PathOf("CellLab")));
        Assert.Empty(await host.Get<IProductInstalledInfoRepository>().CollectAllAsync());
        Assert.Equal(["cell-lab"], uninstalled);
    }

    [Fact]
    public async Task Find_records_an_existing_folder_and_says_why_a_wrong_one_is_refused()
    {
        using var host = new TestHost();
        var folder = Directory.CreateDirectory(host.PathOf("Found")).FullName;
        File.WriteAllText(Path.Combine(folder, "CellLab.exe"), "exe");
        File.WriteAllText(Path.Combine(folder, "build_manifest.json"), JsonSerializer.Serialize(new ProductBuildManifest("cell-lab", "2.0.0")));
        var installer = host.Get<IProductInstaller>();

        // The manifest names cell-lab, so expecting animal-atlas fails with WrongCode. An empty
        // folder, which has neither file, reports ExeNotFound, and deleting only the manifest
        // gives BuildManifestNotFound.
        Assert.Equal(ProductInstallationResolveStatus.WrongCode, (await installer.ResolveAsync(folder, "animal-atlas")).Status);
        Assert.Equal(ProductInstallationResolveStatus.ExeNotFound, (await installer.ResolveAsync(Directory.CreateDirectory(host.PathOf("Empty")).FullName, "cell-lab")).Status);
        File.Delete(Path.Combine(folder, "build_manifest.json"));
        Assert.Equal(ProductInstallationResolveStatus.BuildManifestNotFound, (await installer.ResolveAsync(folder, "cell-lab")).Status);
        File.WriteAllText(Path.Combine(folder, "build_manifest.json"), JsonSerializer.Serialize(new ProductBuildManifest("cell-lab", "2.0.0")));
        var found = await installer.ResolveAsync(folder, "cell-lab");

        // Success records the folder with the version its manifest names.
        Assert.Equal(ProductInstallationResolveStatus.Succeeded, found.Status);
        var installed = Assert.Single(await host.Get<IProductInstalledInfoRepository>().CollectAllAsync());
        Assert.Equal(("cell-lab", "2.0.0"), (installed.Code, installed.Version.ToString()));
    }

    /// <summary>
    /// Waits up to 10 s for a condition on state that other threads update (off the UI thread, the
    /// view models' main-thread scheduler runs elsewhere), retrying while a collection changes under it.
    /// </summary>
    internal static async Task WaitUntil(Func<bool> condition)
    {
        bool Holds()
        {
            // InvalidOperationException also comes from Single when no item or several items
            // match, so that case counts as not yet true.
            try { return condition(); }
            catch (Exception e) when (e is InvalidOperationException or ArgumentException) { return false; }
        }

        // Up to 200 tries 50 ms apart. The final check outside the loop turns a condition that is
        // still false into a test failure.
        for (var i = 0; i < 200 && !Holds(); i++)
        {
            await Task.Delay(50);
        }

        Assert.True(Holds());
    }
}
