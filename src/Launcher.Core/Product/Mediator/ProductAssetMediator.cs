using System.Reactive.Linq;
using Launcher.Core.Product.Services;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Launcher.Core.Product.Mediator;

/// <summary>
/// After each catalog fetch, caches on disk the assets (names, descriptions, icon, screenshots) of
/// every product whose remote info arrived, so they show for installed products offline too.
/// </summary>
public sealed class ProductAssetMediator(
    ProductModelManager modelManager,
    IProductAssetStore assetStore,
    ILogger<ProductAssetMediator> logger) : IHostedService, IDisposable
{
    private IDisposable? _subscription;

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _subscription = modelManager.IsFetching
            .Skip(1)
            .Where(isFetching => !isFetching)
            .SelectMany(_ => CacheAllAsync())
            .Subscribe();
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _subscription?.Dispose();
        return Task.CompletedTask;
    }

    public void Dispose() => _subscription?.Dispose();

    private async Task<int> CacheAllAsync()
    {
        var remoteInfos = modelManager.Items.ToArray().Select(i => i.RemoteInfo.Value).Where(r => r != null).ToList();
        foreach (var remoteInfo in remoteInfos)
        {
            try
            {
                await assetStore.CacheAsync(remoteInfo);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Exception on caching assets: {ProductCode}", remoteInfo.Code);
            }
        }

        return remoteInfos.Count;
    }
}
