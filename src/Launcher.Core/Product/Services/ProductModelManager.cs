/*
 * Keeps one ProductModel per product code in a reactive collection and merges installed info,
 * remote info, license validation results, deployment handles and assets into each model.
 * FetchAsync rebuilds the whole set from the installed and remote repositories plus local license
 * checks, and drops models for codes that neither source reports; concurrent callers share one
 * running fetch. Between fetches, the subscriptions made in the constructor update single models
 * as deployment, license, asset and installer events arrive. Every change to the collection in
 * this class happens under _itemsLock, and models are created on demand by code. Dispose cancels
 * any fetch, disposes and clears the models, then ends the subscriptions.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using Launcher.Core.License;
using Launcher.Core.Net;
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Repositories;
using Microsoft.Extensions.Logging;
using Reactive.Bindings;

namespace Launcher.Core.Product.Services;

public sealed class ProductModelManager : IDisposable
{
    /// <summary>
    /// Mutable backing list; consumers only see it through the read-only Items view built in the
    /// constructor.
    /// </summary>
    private readonly ReactiveCollection<ProductModel> _items = new();
    public readonly ReadOnlyReactiveCollection<ProductModel> Items;

    private readonly ReactivePropertySlim<bool> _isFetching = new(false);
    public IReadOnlyReactiveProperty<bool> IsFetching => _isFetching;

    /// <summary>
    /// Raised when the remote fetch fails with an error NetErrorHandler recognises; the fetch then
    /// goes on with no remote data instead of failing.
    /// </summary>
    private readonly Subject<NetError> _remoteInfoFetchNetFailed = new();

    public IObservable<NetError> RemoteInfoFetchNetFailed => _remoteInfoFetchNetFailed;

    private readonly IProductInstalledInfoRepository _installedInfoRepository;

    private readonly IProductRemoteInfoRepository _remoteInfoRepository;

    private readonly ILicenseService _licenseService;

    private readonly ILogger<ProductModelManager> _logger;

    /// <summary>
    /// Guards _items; _fetchLock below guards only _fetchTask, so the two never need to be held
    /// together except briefly at fetch start.
    /// </summary>
    private readonly object _itemsLock = new();

    private readonly object _fetchLock = new();

    private readonly CancellationTokenSource _disposeCts = new();

    private readonly CompositeDisposable _disposables = new();

    /// <summary>
    /// Non-null while a fetch is running; DoFetchAsync resets it in its finally block.
    /// </summary>
    private Task? _fetchTask;

    public ProductModelManager(IProductInstalledInfoRepository installedInfoRepository,
        IProductRemoteInfoRepository remoteInfoRepository,
        ProductDeploymentManager deploymentManager,
        ILicenseService licenseService,
        IProductAssetStore assetStore,
        IProductInstaller installer,
        ILogger<ProductModelManager> logger)
    {
        _installedInfoRepository = installedInfoRepository;
        _remoteInfoRepository = remoteInfoRepository;

        _licenseService = licenseService;

        _logger = logger;

        _items.DisposeWith(_disposables);
        Items = _items.ToReadOnlyReactiveCollection().DisposeWith(_disposables);
        // All subscriptions go into _disposables so Dispose can end them together.
        deploymentManager.QueueChanged.Subscribe(OnDeploymentQueueChanged).DisposeWith(_disposables);
        licenseService.ValidationFinished.Subscribe(OnLicenseValidationFinished).DisposeWith(_disposables);
        licenseService.ActivationFinished.Subscribe(OnLicenseActivationFinished).DisposeWith(_disposables);
        assetStore.Cached.Subscribe(x => { RefreshAssets(x.Code, x.Assets); }).DisposeWith(_disposables);
        // SelectMany runs each async handler as its event arrives; the handlers catch their own
        // exceptions, so a failure never ends these pipelines.
        installer.Installed.SelectMany(OnInstalledOrUpdatedAsync).Subscribe().DisposeWith(_disposables);
        installer.Resolved.SelectMany(OnResolvedAsync).Subscribe().DisposeWith(_disposables);
        installer.Updated.SelectMany(OnInstalledOrUpdatedAsync).Subscribe().DisposeWith(_disposables);
        // Uninstall only clears installed info; the model stays in the collection.
        installer.Uninstalled.Subscribe(ClearInstalled).DisposeWith(_disposables);
    }

    public void Dispose()
    {
        // Cancelling first lets an in-flight DoFetchAsync stop, since it only observes this token.
        _disposeCts.Cancel();
        _disposeCts.Dispose();

        // Models are disposed before the list is cleared, so none is dropped undisposed.
        lock (_itemsLock)
        {
            foreach (var item in _items)
            {
                item.Dispose();
            }

            _items.Clear();
        }

        _disposables.Dispose();
    }

    public ProductModel GetOrCreate(string code)
    {
        lock (_itemsLock)
        {
            return GetOrCreateInternal(code);
        }
    }

    /// <summary>
    /// Coalesces fetches: a second caller while one runs gets the same task. WaitAsync applies the
    /// caller's token only to the caller's wait; cancelling it does not stop the shared fetch.
    /// </summary>
    public Task FetchAsync(CancellationToken cancellationToken = default)
    {
        lock (_fetchLock)
        {
            if (_fetchTask is not null)
            {
                _logger.LogInformation("Fetch is already in progress. Waiting for the existing task.");
                return _fetchTask.WaitAsync(cancellationToken);
            }

            // DoFetchAsync runs up to its first await here, so IsFetching becomes true before this
            // method returns.
            _fetchTask = DoFetchAsync();
            return _fetchTask.WaitAsync(cancellationToken);
        }
    }

    public void RefreshRemote(ProductRemoteInfo remoteInfo)
    {
        lock (_itemsLock)
        {
            GetOrCreateInternal(remoteInfo.Code).RemoteInfo.Value = remoteInfo;
        }
    }

    public void RefreshInstalled(ProductInstalledInfo installedInfo)
    {
        lock (_itemsLock)
        {
            GetOrCreateInternal(installedInfo.Code).InstalledInfo.Value = installedInfo;
        }
    }

    public void ClearInstalled(string productCode)
    {
        lock (_itemsLock)
        {
            var item = GetInternal(productCode);
            if (item == null)
            {
                return;
            }

            item.InstalledInfo.Value = null;
        }
    }

    /// <summary>
    /// The model is created if missing, but assets are kept only when installed info already
    /// exists; otherwise they are dropped.
    /// </summary>
    public void RefreshAssets(string code, ProductAssets assets)
    {
        lock (_itemsLock)
        {
            var installedInfo = GetOrCreateInternal(code).InstalledInfo.Value;
            if (installedInfo == null)
            {
                return;
            }

            installedInfo.Assets.Value = assets;
        }
    }

    public ProductModel? Get(string code)
    {
        lock (_itemsLock)
        {
            return GetInternal(code);
        }
    }

    private async Task DoFetchAsync()
    {
        try
        {
            _logger.LogInformation("Fetch started");
            _isFetching.Value = true;

            // Only the dispose token reaches the repositories; callers' tokens never cancel the
            // fetch itself.
            var cancellationToken = _disposeCts.Token;


            // A failure here is not caught locally; it reaches the outer catch, is logged as
            // critical and rethrown to every waiting caller.
            var installedInfos =
                await _installedInfoRepository.CollectAllAsync(cancellationToken);
            IReadOnlyList<ProductRemoteInfo> remoteInfos;
            try
            {
                remoteInfos = await _remoteInfoRepository.FetchAllAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                // Only recognised network errors become an empty remote list plus a
                // RemoteInfoFetchNetFailed event; anything else is rethrown.
                if (NetErrorHandler.TryHandle(ex, _logger, out var netError))
                {
                    remoteInfos = Array.Empty<ProductRemoteInfo>();
                    _remoteInfoFetchNetFailed.OnNext(netError);
                }
                else
                {
                    throw;
                }
            }

            // Collect product codes from both installed and remote to make the full list
            var codeNames = installedInfos.Select(x => new
                {
                    x.Code,
                    x.Name
                }).Concat(remoteInfos.Select(x => new
                {
                    x.Code,
                    x.Name
                }))
                .GroupBy(x => x.Code)
                .ToDictionary(g => g.Key, g => g.First().Name);

            // ToDictionary throws if one source reports the same code twice, which fails the whole
            // fetch.
            var installedMap = installedInfos.ToDictionary(i => i.Code);
            var remoteMap = remoteInfos.ToDictionary(i => i.Code);

            // Runs one local license check per code in parallel and keys the results by the
            // product code each result reports.
            var licenses = (await Task.WhenAll(codeNames.Select(x =>
                        _licenseService.ValidateLocalAsync(x.Key, x.Value, cancellationToken))))
                .ToDictionary(r => r.ProductCode);

            // The lock is taken only after all awaits, so it is never held across asynchronous
            // work.
            lock (_itemsLock)
            {
                // Remove items that do not exist in codeNames
                foreach (var item in _items.Where(i => !codeNames.ContainsKey(i.Code)).ToList())
                {
                    _items.Remove(item);
                    item.Dispose();
                }

                // Add or update
                foreach (var (code, _) in codeNames)
                {
                    var model = GetOrCreateInternal(code);
                    // Each value is overwritten, so a product missing from a source now gets null
                    // for that part.
                    model.InstalledInfo.Value = installedMap.GetValueOrDefault(code);
                    model.RemoteInfo.Value = remoteMap.GetValueOrDefault(code);
                    model.LicenseValidationResult.Value = licenses.GetValueOrDefault(code);
                }
            }

            _logger.LogInformation("Fetch finished");
        }
        catch (OperationCanceledException ex)
        {
            // Cancellation is expected on dispose, so it is logged at debug level only, then
            // rethrown.
            _logger.LogDebug(ex, "Fetch cancelled");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "Fetch exception");
            throw;
        }
        finally
        {
            // Clearing _fetchTask lets the next FetchAsync start a fresh fetch, whether this one
            // succeeded, failed or was cancelled.
            _isFetching.Value = false;

            lock (_fetchLock)
            {
                _fetchTask = null;
            }
        }
    }

    private ProductModel? GetInternal(string code)
    {
        // Linear scan with ordinal, case-sensitive code comparison; callers must hold _itemsLock.
        return _items.FirstOrDefault(i => i.Code == code);
    }

    /// <summary>
    /// Callers must hold _itemsLock; otherwise two threads could add duplicate models for one code.
    /// </summary>
    private ProductModel GetOrCreateInternal(string code)
    {
        var item = GetInternal(code);
        if (item != null)
        {
            return item;
        }

        item = new ProductModel(code);
        _items.Add(item);
        return item;
    }

    /// <summary>
    /// Used for both install and update events. Only a succeeded handle with a manifest leads to
    /// re-reading installed info; any exception is logged and Unit is still returned so the
    /// pipeline keeps running.
    /// </summary>
    private async Task<Unit> OnInstalledOrUpdatedAsync(ProductInstallationHandle handle)
    {
        try
        {
            if (handle.Status.Value != ProductInstallationStatus.Succeeded)
            {
                return Unit.Default;
            }

            var manifest = handle.Result;
            if (manifest == null)
            {
                return Unit.Default;
            }

            // Uses CancellationToken.None, so Dispose does not stop this read.
            var installedInfo = await _installedInfoRepository.CollectAsync(manifest, CancellationToken.None);
            if (installedInfo == null)
            {
                return Unit.Default;
            }

            RefreshInstalled(installedInfo);
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "Exception on resolved.");
        }

        return Unit.Default;
    }

    /// <summary>
    /// Same flow as installs, but driven by resolve results, which carry their own status and
    /// manifest.
    /// </summary>
    private async Task<Unit> OnResolvedAsync(ProductInstallationResolveResult result)
    {
        try
        {
            if (result.Status != ProductInstallationResolveStatus.Succeeded)
            {
                return Unit.Default;
            }

            var manifest = result.Manifest;
            if (manifest == null)
            {
                return Unit.Default;
            }

            var installedInfo = await _installedInfoRepository.CollectAsync(manifest, CancellationToken.None);
            if (installedInfo == null)
            {
                return Unit.Default;
            }

            RefreshInstalled(installedInfo);
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "Exception on installation resolve result");
        }

        return Unit.Default;
    }

    /// <summary>
    /// Maps deployment queue changes onto models by the handle's remote product code. Add cases
    /// create models when missing, while Remove cases only clear handles on existing models; other
    /// change reasons are ignored.
    /// </summary>
    private void OnDeploymentQueueChanged(IChangeSet<ProductDeploymentHandle> changeSet)
    {
        lock (_itemsLock)
        {
            foreach (var change in changeSet)
            {
                switch (change.Reason)
                {
                    // A cleared queue resets the handle on every model, not just those that had
                    // one.
                    case ListChangeReason.Clear:
                        foreach (var item in _items)
                        {
                            item.DeploymentHandle.Value = null;
                        }

                        break;
                    case ListChangeReason.Add:
                    {
                        var item = GetOrCreateInternal(change.Item.Current.RemoteInfo.Code);
                        item.DeploymentHandle.Value = change.Item.Current;
                        break;
                    }
                    case ListChangeReason.AddRange:
                    {
                        foreach (var handle in change.Range)
                        {
                            var item = GetOrCreateInternal(handle.RemoteInfo.Code);
                            item.DeploymentHandle.Value = handle;
                        }

                        break;
                    }
                    case ListChangeReason.Remove:
                    {
                        var item = GetInternal(change.Item.Current.RemoteInfo.Code);
                        if (item != null)
                        {
                            item.DeploymentHandle.Value = null;
                        }

                        break;
                    }
                    case ListChangeReason.RemoveRange:
                    {
                        foreach (var handle in change.Range)
                        {
                            var item = GetInternal(handle.RemoteInfo.Code);
                            if (item != null)
                            {
                                item.DeploymentHandle.Value = null;
                            }
                        }

                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A validation result for an unknown code creates its model.
    /// </summary>
    private void OnLicenseValidationFinished(LicenseValidationResult result)
    {
        lock (_itemsLock)
        {
            GetOrCreateInternal(result.ProductCode).LicenseValidationResult.Value = result;
        }
    }

    private void OnLicenseActivationFinished(LicenseActivationResult result)
    {
        lock (_itemsLock)
        {
            // Activation results carry a nested validation result, which is stored the same way as
            // a direct validation.
            GetOrCreateInternal(result.ProductCode).LicenseValidationResult.Value = result.Validation;
        }
    }
}
