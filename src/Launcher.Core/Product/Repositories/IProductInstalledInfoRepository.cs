/*
 * Repository for installed-product info: gather all entries, or build one entry from a given
 * installation manifest.
 */
using Launcher.Core.Product.Models;

namespace Launcher.Core.Product.Repositories;

public interface IProductInstalledInfoRepository
{
    Task<IReadOnlyList<ProductInstalledInfo>> CollectAllAsync(
        CancellationToken cancellationToken = default);

    Task<ProductInstalledInfo> CollectAsync(
        ProductInstallationManifest installationManifest,
        CancellationToken cancellationToken = default);
}
