/*
 * Contract that checks a product install path and returns a validation result.
 */
using Launcher.Core.Product.Models;

namespace Launcher.Core.Product.Services;

public interface IProductDestPathValidator
{
    ProductDestPathValidationResult Validate(string path);
}
