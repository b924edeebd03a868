/*
 * Supplies the root path for all products and one product's path by code.
 */
namespace Launcher.Core.Product.Services;

public interface IProductPathProvider
{
    string GetProductsRootPath();

    string GetProductRootPath(string code);
}
