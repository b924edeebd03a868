/*
 * Starts a product from a path with a license path, and reports whether a path is running.
 */
using Launcher.Core.Product.Models;

namespace Launcher.Core.Product.Services;

public interface IProductLaunchProcessor
{
    ProductLaunchResult Launch(string path, string licensePath);

    bool IsLaunched(string path);
}
