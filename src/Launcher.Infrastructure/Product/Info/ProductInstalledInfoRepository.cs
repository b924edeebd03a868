/*
 * Builds the view of installed products by joining each saved installation manifest with the build
 * manifest found in its folder and with the product's stored assets. CollectAllAsync skips
 * manifests whose folder or executable no longer exists. It collects the rest in parallel and
 * drops any entry that fails. CollectAsync does not throw for a bad installation: a missing build
 * manifest or any exception is logged and becomes null.
 */
using Launcher.Core.Product;
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Repositories;
using Launcher.Infrastructure.Product.Deployment;
using Microsoft.Extensions.Logging;
using Semver;
using System.IO;

namespace Launcher.Infrastructure.Product.Info;

public class ProductInstalledInfoRepository : IProductInstalledInfoRepository
{
    public ProductInstalledInfoRepository(
        ProductInstallationManifestStore manifestStore,
        IProductAssetStore assetStore,
        ProductBuildManifestLocator buildManifestLocator,
        ILogger<ProductInstalledInfoRepository> logger)
    {
        _manifestStore = manifestStore;
        _assetStore = assetStore;
        _buildManifestLocator = buildManifestLocator;
        _logger = logger;
    }

    private readonly ProductInstallationManifestStore _manifestStore;
    private readonly IProductAssetStore _assetStore;
    private readonly ProductBuildManifestLocator _buildManifestLocator;
    private readonly ILogger<ProductInstalledInfoRepository> _logger;

    public async Task<IReadOnlyList<ProductInstalledInfo>> CollectAllAsync(CancellationToken cancellationToken = default)
    {
        IReadOnlyList<ProductInstallationManifest> manifests = await _manifestStore.LoadAsync(cancellationToken);
        // The remaining manifests are collected concurrently; Task.WhenAll keeps results in input
        // order, and null entries mark failures that are filtered out below.
        IReadOnlyList<ProductInstalledInfo?> installedInfos = await Task.WhenAll(
            manifests.Where(x => Directory.Exists(x.RootPath) && File.Exists(x.ExePath))
            .ToList()
            .Select(m => CollectAsync(m, cancellationToken)));

        return installedInfos.Where(i => i != null).ToArray()!;
    }

    public async Task<ProductInstalledInfo?> CollectAsync(ProductInstallationManifest installationManifest, CancellationToken cancellationToken = default)
    {
        try
        {
            ProductBuildManifest? buildManifest = _buildManifestLocator.Locate(installationManifest.RootPath);

            if (buildManifest == null)
            {
                _logger.LogError("Build manifest not found: {Path}", installationManifest.RootPath);
                return null;
            }

            // SemVersion.Parse throws on an invalid version string; the catch below handles it and
            // the result is null.
            SemVersion version = SemVersion.Parse(buildManifest.Version);
            // The display name is the executable's file name without its extension, e.g.
            // '.../Foo/Foo.exe' gives 'Foo'.
            string name = Path.GetFileNameWithoutExtension(installationManifest.ExePath);
            ProductAssets? assets = await _assetStore.GetAsync(buildManifest.ProductCode, cancellationToken);
            // The product code comes from the build manifest, not the installation manifest, and
            // assets may be null.
            return new ProductInstalledInfo(buildManifest.ProductCode, name, version, installationManifest, assets);
        }
        catch (Exception e)
        {
            // Cancellation is caught here as well, so it also ends as a logged null rather than a
            // thrown exception.
            _logger.LogCritical(e, "Exception on collecting");
        }

        return null;
    }
}
