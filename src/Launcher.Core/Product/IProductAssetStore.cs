/*
 * Declares a store that caches product assets from remote product info, checks or fetches them by
 * product code, and exposes observed (code, assets) pairs.
 */
using Launcher.Core.Product.Models;

namespace Launcher.Core.Product;

public interface IProductAssetStore
{
    /// <summary>
    /// Each item pairs a product code with its assets.
    /// </summary>
    IObservable<(string Code, ProductAssets Assets)> Cached { get; }
    
    Task<ProductAssets> CacheAsync(
        ProductRemoteInfo remoteInfo,
        CancellationToken cancellationToken = default);

    Task<bool> IsCached(
        string productCode,
        CancellationToken cancellationToken = default);
    
    Task<ProductAssets> GetAsync(
        string productCode,
        CancellationToken cancellationToken = default);
}
