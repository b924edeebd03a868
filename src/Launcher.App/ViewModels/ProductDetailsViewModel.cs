using System.Globalization;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Launcher.App.Dialog.Messages;
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Services;
using ReactiveUI;

namespace Launcher.App.ViewModels;

/// <summary>
/// The side panel of the selected card: its texts, images and the actions that fit its state.
/// </summary>
public sealed partial class ProductDetailsViewModel : ObservableObject, IDisposable
{
    private readonly ProductDeploymentManager _deploymentManager;
    private readonly ProductLaunchService _launchService;
    private readonly CompositeDisposable _disposables = [];

    [ObservableProperty] private ProductModel? _product;
    [ObservableProperty] private bool _isProductDetailsOpened;
    [ObservableProperty] private string _title = string.Empty;
    [ObservableProperty] private string? _coverImage;
    [ObservableProperty] private IReadOnlyList<string> _screenshots = [];
    [ObservableProperty] private string _description = string.Empty;
    [ObservableProperty] private bool _isActivated;
    [ObservableProperty] private bool _isInstalled;
    [ObservableProperty] private bool _isDeploying;

    public ProductDetailsViewModel(ProductCatalogViewModel catalog, ProductDeploymentManager deploymentManager, ProductLaunchService launchService)
    {
        _deploymentManager = deploymentManager;
        _launchService = launchService;
        catalog.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(ProductCatalogViewModel.SelectedCard))
            {
                Product = catalog.SelectedCard?.Model;
                Refresh();
            }
        };
        catalog.Changed.ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(_ => Refresh()).DisposeWith(_disposables);
    }

    private ProductRemoteInfo? RemoteInfo => Product?.RemoteInfo.Value;

    private ProductInstalledInfo? InstalledInfo => Product?.InstalledInfo.Value;

    /// <summary>
    /// Every image of the product, the cover first.
    /// </summary>
    private IReadOnlyList<string> Images =>
        Product == null ? [] : ProductCardViewModel.Assets(Product)?.ScreenshotPaths is { Count: > 0 } paths ? paths : RemoteInfo?.ScreenshotUrls ?? [];

    private void Refresh()
    {
        IsProductDetailsOpened = Product != null;
        if (Product == null)
        {
            return;
        }

        var images = Images;
        Title = ProductCardViewModel.LocalizedName(Product);
        CoverImage = images.FirstOrDefault();
        Screenshots = images.Skip(1).ToList();
        var description = RemoteInfo?.Description ?? ProductCardViewModel.Assets(Product)?.Description;
        Description = description?.Get(CultureInfo.CurrentUICulture) ?? description?.Map.Values.FirstOrDefault() ?? string.Empty;
        IsActivated = Product.IsLicenseValid;
        IsInstalled = InstalledInfo != null;
        IsDeploying = Product.DeploymentHandle.Value != null;
    }

    [RelayCommand]
    private void OpenImage(string? pathOrUrl)
    {
        var images = Images;
        if (pathOrUrl != null && images.Contains(pathOrUrl))
        {
            WeakReferenceMessenger.Default.Send(new OpenImageDialogMessage(images, images.ToList().IndexOf(pathOrUrl)));
        }
    }

    [RelayCommand]
    private Task Launch() => Product == null ? Task.CompletedTask : ProductCardViewModel.LaunchAsync(_launchService, Product);

    [RelayCommand]
    private void Activate()
    {
        if (Product != null) WeakReferenceMessenger.Default.Send(new OpenLicenseActivationDialogMessage(Product.Code));
    }

    [RelayCommand]
    private void Deploy()
    {
        if (RemoteInfo != null) WeakReferenceMessenger.Default.Send(new OpenProductDeploymentDialogMessage(RemoteInfo));
    }

    [RelayCommand]
    private void CancelDeploy()
    {
        if (Product != null) _deploymentManager.Cancel(Product.Code);
    }

    [RelayCommand]
    private void Update()
    {
        if (RemoteInfo != null && InstalledInfo != null && Product?.DeploymentHandle.Value == null)
        {
            _deploymentManager.Enqueue(InstalledInfo.Manifest, RemoteInfo);
        }
    }

    [RelayCommand]
    private void ResolveInstallation()
    {
        if (RemoteInfo != null) WeakReferenceMessenger.Default.Send(new OpenProductInstallationResolveDialogMessage(RemoteInfo));
    }

    [RelayCommand]
    private void Uninstall()
    {
        if (Product != null)
        {
            WeakReferenceMessenger.Default.Send(new OpenProductUninstallDialogMessage(Product.Code, ProductCardViewModel.LocalizedName(Product), InstalledInfo?.Manifest));
        }
    }

    public void Dispose() => _disposables.Dispose();
}
