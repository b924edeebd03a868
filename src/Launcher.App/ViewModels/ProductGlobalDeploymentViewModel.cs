using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Launcher.Core.Product.Services;
using ReactiveUI;

namespace Launcher.App.ViewModels;

/// <summary>
/// The bar above the catalog: how many deployments run and updates wait, Update all and Cancel all.
/// </summary>
public sealed partial class ProductGlobalDeploymentViewModel : ObservableObject, IDisposable
{
    private readonly ProductDeploymentManager _deploymentManager;
    private readonly ProductModelManager _modelManager;
    private readonly CompositeDisposable _disposables = [];

    [ObservableProperty] private int _downloadingCount;
    [ObservableProperty] private bool _isDownloading;
    [ObservableProperty] private int _updatesAvailableCount;
    [ObservableProperty] private bool _hasUpdates;

    public ProductGlobalDeploymentViewModel(ProductDeploymentManager deploymentManager, ProductModelManager modelManager, ProductCatalogViewModel catalog)
    {
        _deploymentManager = deploymentManager;
        _modelManager = modelManager;
        deploymentManager.InQueueCount.ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(count =>
        {
            DownloadingCount = count;
            IsDownloading = count > 0;
        }).DisposeWith(_disposables);
        catalog.Changed.ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(_ =>
        {
            UpdatesAvailableCount = modelManager.Items.Count(m => m.CanUpdate.Value);
            HasUpdates = UpdatesAvailableCount > 0;
        }).DisposeWith(_disposables);
    }

    [RelayCommand]
    private void UpdateAll()
    {
        foreach (var model in _modelManager.Items.Where(m => m.CanUpdate.Value).ToList())
        {
            _deploymentManager.Enqueue(model.InstalledInfo.Value.Manifest, model.RemoteInfo.Value);
        }
    }

    [RelayCommand]
    private void CancelAll() => _deploymentManager.CancelAll();

    public void Dispose() => _disposables.Dispose();
}
