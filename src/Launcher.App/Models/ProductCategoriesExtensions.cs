using Launcher.Core.Product.Models;

namespace Launcher.App.Models;

/// <summary>
/// Provides extension methods for converting product category flag enums to their corresponding single category enum
/// values.
/// </summary>
public static class ProductCategoriesExtensions
{
    /// <summary>
    /// Converts the specified <see cref="ProductCategories"/> flag to its corresponding single <see
    /// cref="ProductCategory"/> value.
    /// </summary>
    /// <param name="value">The flag value representing one or more product categories.</param>
    /// <returns>The <see cref="ProductCategory"/> value corresponding to the first matching category in the flag. Returns <see
    /// cref="ProductCategory.Unknown"/> if no known category is present.</returns>
    public static ProductCategory ToFirstCategory(this ProductCategories value)
    {
        if (value.HasFlag(ProductCategories.Animals))
            return ProductCategory.Animals;

        if (value.HasFlag(ProductCategories.Cells))
            return ProductCategory.Cells;

        if (value.HasFlag(ProductCategories.Plants))
            return ProductCategory.Plants;

        return ProductCategory.Unknown;
    }
}
