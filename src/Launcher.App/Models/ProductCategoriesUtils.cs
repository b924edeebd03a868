using Launcher.Core.Product.Models;

namespace Launcher.App.Models;

/// <summary>
/// Provides helpers for converting product categories to their flag representation.
/// </summary>
public static class ProductCategoriesUtils
{
    /// <summary>
    /// Converts the specified product category to its corresponding ProductCategories enumeration value.
    /// </summary>
    /// <param name="value">The product category to convert.</param>
    /// <returns>The ProductCategories enumeration value that corresponds to the specified product category. Returns
    /// ProductCategories.None if the input value is not recognized.</returns>
    public static ProductCategories FromCategory(ProductCategory value) => value switch
    {
        ProductCategory.Animals => ProductCategories.Animals,
        ProductCategory.Cells => ProductCategories.Cells,
        ProductCategory.Plants => ProductCategories.Plants,
        _ => ProductCategories.None,
    };
}
