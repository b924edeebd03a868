using System.Globalization;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Launcher.App.Models;
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Services;
using ReactiveUI;

namespace Launcher.App.ViewModels;

/// <summary>
/// One product of the catalog: its installed and remote info joined by code.
/// </summary>
public sealed partial class ProductCardViewModel : ObservableObject, IDisposable
{
    private readonly ProductCatalogViewModel _catalog;
    private readonly ProductLaunchService _launchService;
    private readonly CompositeDisposable _disposables = [];

    [ObservableProperty] private string _name = string.Empty;
    [ObservableProperty] private string? _imageUrl;
    [ObservableProperty] private bool _hasAccess;
    [ObservableProperty] private bool _isDownloading;
    [ObservableProperty] private bool _hasUpdate;
    [ObservableProperty] private TimeSpan _timeLeft;
    [ObservableProperty] private bool _isSelected;

    public ProductCardViewModel(ProductModel model, ProductCatalogViewModel catalog, ProductLaunchService launchService)
    {
        Model = model;
        _catalog = catalog;
        _launchService = launchService;
        Changed = Observable.Merge(
            model.InstalledInfo.Select(_ => Unit.Default),
            model.InstalledInfo.Select(i => i?.Assets ?? Observable.Return<ProductAssets>(null!)).Switch().Select(_ => Unit.Default),
            model.RemoteInfo.Select(_ => Unit.Default),
            model.LicenseValidationResult.Select(_ => Unit.Default),
            model.DeploymentHandle.Select(_ => Unit.Default),
            model.CanUpdate.Select(_ => Unit.Default));
        Changed.ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(_ => Refresh()).DisposeWith(_disposables);
    }

    public ProductModel Model { get; }

    public string Code => Model.Code;

    /// <summary>
    /// Fires whenever anything shown of the product changes.
    /// </summary>
    public IObservable<Unit> Changed { get; }

    public bool IsInCategory(ProductCategory category) =>
        category == ProductCategory.Unknown ||
        (Model.RemoteInfo.Value?.Categories ?? ProductCategories.None).HasFlag(ProductCategoriesUtils.FromCategory(category));

    [RelayCommand]
    private void Select() => _catalog.SelectedCard = this;

    [RelayCommand]
    private Task Launch() => LaunchAsync(_launchService, Model);

    public void Dispose() => _disposables.Dispose();

    internal static async Task LaunchAsync(ProductLaunchService launchService, ProductModel model)
    {
        using var _ = await launchService.Launch(model.Code);
    }

    private void Refresh()
    {
        Name = LocalizedName(Model);
        ImageUrl = Assets(Model)?.IconPath ?? Model.RemoteInfo.Value?.IconUrl;
        HasAccess = Model.IsLicenseValid;
        IsDownloading = Model.DeploymentHandle.Value != null;
        HasUpdate = Model.InstalledInfo.Value?.DefineMode(Model.RemoteInfo.Value) is ProductUpdateMode.Soft or ProductUpdateMode.Force;
        var expiration = Model.LicenseValidationResult.Value?.ExpirationDate ?? DateTime.MinValue;
        TimeLeft = expiration == DateTime.MaxValue ? TimeSpan.MaxValue : expiration - DateTime.UtcNow;
    }

    /// <summary>
    /// The cached assets of an installed product, when it has them.
    /// </summary>
    internal static ProductAssets? Assets(ProductModel model) => model.InstalledInfo.Value?.Assets.Value;

    internal static string LocalizedName(ProductModel model) =>
        model.RemoteInfo.Value?.LocNames.Get(CultureInfo.CurrentUICulture)
        ?? Assets(model)?.LocNames?.Get(CultureInfo.CurrentUICulture)
        ?? model.RemoteInfo.Value?.LocNames.Get(CultureInfo.GetCultureInfo("en"))
        ?? model.Name
        ?? model.Code;
}
