using CommunityToolkit.Mvvm.ComponentModel;
using Launcher.Core.Product.Services;
using ReactiveUI;

namespace Launcher.App.ViewModels;

/// <summary>
/// Shown in place of the catalog when no card is left and nothing is loading.
/// </summary>
public sealed partial class ProductCatalogPlaceholderViewModel : ObservableObject
{
    [ObservableProperty] private bool _isVisible;

    public ProductCatalogPlaceholderViewModel(ProductCatalogViewModel catalog, ProductModelManager modelManager)
    {
        void Update() => IsVisible = !catalog.IsVisible && !modelManager.IsFetching.Value;
        catalog.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(ProductCatalogViewModel.IsVisible)) Update();
        };
        modelManager.IsFetching.ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(_ => Update());
    }

    public string Title => "ProductCatalogPlaceholderTitle";

    public string Description => "ProductCatalogPlaceholderDescription";

    public string ImagePath => "/Assets/Icons/catalog_empty.svg";
}
