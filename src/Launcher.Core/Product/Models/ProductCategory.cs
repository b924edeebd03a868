namespace Launcher.Core.Product.Models;

public enum ProductCategory
{
    Unknown,
    Animals,
    Cells,
    Plants
}

[Flags]
public enum ProductCategories
{
    None = 0,
    Animals = 1,
    Cells = 2,
    Plants = 4
}
