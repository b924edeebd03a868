using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Launcher.Core.Product.Models;
using Reactive.Bindings;

namespace Launcher.App.ViewModels;

/// <summary>
/// The category buttons; at most one is selected, and Unknown means no category filter.
/// </summary>
public sealed class ProductCategoriesViewModel : ObservableObject, IDisposable
{
    public ReactivePropertySlim<ProductCategory> Selected { get; } = new(ProductCategory.Unknown);

    public IReadOnlyList<ProductCategoryViewModel> Categories { get; }

    public ProductCategoriesViewModel()
    {
        Categories = [.. Enum.GetValues<ProductCategory>().Where(c => c != ProductCategory.Unknown).Select(c => new ProductCategoryViewModel(c, this))];
        Selected.Subscribe(selected =>
        {
            foreach (var category in Categories)
            {
                category.IsSelected = category.Category == selected;
            }
        });
    }

    public void Select(ProductCategory category) =>
        Selected.Value = Selected.Value == category ? ProductCategory.Unknown : category;

    public void Dispose() => Selected.Dispose();
}

public sealed partial class ProductCategoryViewModel(ProductCategory category, ProductCategoriesViewModel owner) : ObservableObject
{
    [ObservableProperty] private bool _isSelected;

    public ProductCategory Category => category;

    public string Key => $"ProductCategory{category}";

    public string IconPath => $"/Assets/Icons/category_{category.ToString().ToLowerInvariant()}.svg";

    [RelayCommand]
    private void Select() => owner.Select(category);
}
