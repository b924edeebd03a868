using System.Reactive.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Launcher.App.Dialog;
using Launcher.App.Dialog.Messages;
using Launcher.App.ViewModels.Dialogs;
using Launcher.Core.Product.Services;
using Launcher.Core.SelfUpdate;
using Microsoft.Extensions.Logging;
using ReactiveUI;

namespace Launcher.App.ViewModels;

/// <summary>
/// The window's panes, the loading flag and the opened dialog. Dialogs open on the messages in
/// Dialog/Messages; the catalog is fetched and the launcher's version checked at start.
/// </summary>
public sealed partial class MainViewModel : ObservableObject
{
    private readonly DialogViewModelFactory _dialogs;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDialogOpened))]
    private DialogViewModel? _openedDialog;

    [ObservableProperty] private bool _isLoading;

    public MainViewModel(
        MenuBarViewModel menuBar,
        ProductFiltersViewModel productFilters,
        ProductGlobalDeploymentViewModel productGlobalDeployment,
        ProductCategoriesViewModel productCategories,
        ProductCatalogViewModel productCatalog,
        ProductCatalogPlaceholderViewModel productCatalogPlaceholder,
        ProductActiveDeploymentViewModel productActiveDeployment,
        ProductDetailsViewModel productDetails,
        ProductModelManager modelManager,
        SelfUpdateService selfUpdateService,
        DialogViewModelFactory dialogs,
        ILogger<MainViewModel> logger)
    {
        MenuBar = menuBar;
        ProductFilters = productFilters;
        ProductGlobalDeployment = productGlobalDeployment;
        ProductCategories = productCategories;
        ProductCatalog = productCatalog;
        ProductCatalogPlaceholder = productCatalogPlaceholder;
        ProductActiveDeployment = productActiveDeployment;
        ProductDetails = productDetails;
        _dialogs = dialogs;

        modelManager.IsFetching.ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(isFetching => IsLoading = isFetching);

        var messenger = WeakReferenceMessenger.Default;
        messenger.Register<MainViewModel, OpenAboutDialogMessage>(this, (r, _) => r.Open(r._dialogs.About(r.CloseDialog)));
        messenger.Register<MainViewModel, OpenSupportDialogMessage>(this, (r, _) => r.Open(r._dialogs.Support(r.CloseDialog)));
        messenger.Register<MainViewModel, OpenErrorDialogMessage>(this, (r, m) => r.Open(r._dialogs.Error(m.Message, r.CloseDialog)));
        messenger.Register<MainViewModel, OpenProductDeploymentDialogMessage>(this, (r, m) => r.Open(r._dialogs.ProductDeployment(m.RemoteInfo, r.CloseDialog)));
        messenger.Register<MainViewModel, OpenLicenseActivationDialogMessage>(this, (r, m) => r.Open(r._dialogs.LicenseActivation(m.ProductCode, r.CloseDialog)));
        messenger.Register<MainViewModel, OpenProductInstallationResolveDialogMessage>(this, (r, m) => r.Open(r._dialogs.InstallationResolve(m.RemoteInfo, r.CloseDialog)));
        messenger.Register<MainViewModel, OpenProductUninstallDialogMessage>(this, (r, m) => r.Open(r._dialogs.ProductUninstall(m.ProductCode, m.ProductName, m.Manifest, r.CloseDialog)));
        messenger.Register<MainViewModel, OpenImageDialogMessage>(this, (r, m) => r.Open(r._dialogs.Image(m.PathsOrUrls, m.StartIndex, r.CloseDialog)));

        Started = StartAsync(modelManager, selfUpdateService, logger);
    }

    public MenuBarViewModel MenuBar { get; }
    public ProductFiltersViewModel ProductFilters { get; }
    public ProductGlobalDeploymentViewModel ProductGlobalDeployment { get; }
    public ProductCategoriesViewModel ProductCategories { get; }
    public ProductCatalogViewModel ProductCatalog { get; }
    public ProductCatalogPlaceholderViewModel ProductCatalogPlaceholder { get; }
    public ProductActiveDeploymentViewModel ProductActiveDeployment { get; }
    public ProductDetailsViewModel ProductDetails { get; }

    public bool IsDialogOpened => OpenedDialog != null;

    /// <summary>
    /// The first fetch and the self-update check.
    /// </summary>
    public Task Started { get; }

    public void CloseDialog() => OpenedDialog = null;

    private void Open(DialogViewModel dialog) => OpenedDialog = dialog;

    private async Task StartAsync(ProductModelManager modelManager, SelfUpdateService selfUpdateService, ILogger logger)
    {
        try
        {
            await modelManager.FetchAsync();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "First fetch failed");
        }

        var decision = await selfUpdateService.CheckAsync();
        if (decision.Mode != SelfUpdateMode.None)
        {
            var info = decision.VersionInfo;
            Observable.Return(info).ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(_ =>
                Open(_dialogs.SelfUpdate(decision.Mode == SelfUpdateMode.Force, info.DownloadUrl, info.ReleaseNotes ?? string.Empty, CloseDialog)));
        }
    }
}
