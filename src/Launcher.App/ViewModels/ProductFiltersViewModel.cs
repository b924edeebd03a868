using System.Reactive.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Services;
using Microsoft.Extensions.Logging;
using Reactive.Bindings;

namespace Launcher.App.ViewModels;

public sealed class ProductFiltersViewModel : ObservableObject, IDisposable
{
    public enum FilterType
    {
        All,
        Installed
    }

    private readonly ProductModelManager _modelManager;
    private readonly ProductCategoriesViewModel _categories;
    private readonly ILogger<ProductFiltersViewModel> _logger;

    public ProductFiltersViewModel(ProductModelManager modelManager, ProductCategoriesViewModel categories, ILogger<ProductFiltersViewModel> logger)
    {
        _modelManager = modelManager;
        _categories = categories;
        _logger = logger;
        AllCommand = new RelayCommand(() => Filter.Value = FilterType.All);
        InstalledCommand = new RelayCommand(() => Filter.Value = FilterType.Installed);
        ResetCommand = new AsyncRelayCommand(ResetAsync);
    }

    public ReactivePropertySlim<FilterType> Filter { get; } = new(FilterType.All);

    public IObservable<bool> All => Filter.Select(f => f == FilterType.All);

    public IObservable<bool> Installed => Filter.Select(f => f == FilterType.Installed);

    public IRelayCommand AllCommand { get; }

    public IRelayCommand InstalledCommand { get; }

    /// <summary>
    /// Clears the filters and the category, then fetches the catalog again.
    /// </summary>
    public IAsyncRelayCommand ResetCommand { get; }

    public bool Accepts(ProductModel model) =>
        Filter.Value == FilterType.All || model.InstalledInfo.Value != null;

    private async Task ResetAsync()
    {
        Filter.Value = FilterType.All;
        _categories.Selected.Value = ProductCategory.Unknown;
        try
        {
            await _modelManager.FetchAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Refresh failed");
        }
    }

    public void Dispose() => Filter.Dispose();
}
