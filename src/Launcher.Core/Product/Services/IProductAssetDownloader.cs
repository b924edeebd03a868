/*
 * Loads a product's icon and screenshots under a destination path, returning a string for the icon
 * and for each screenshot.
 */
namespace Launcher.Core.Product.Services;

public interface IProductAssetDownloader
{
    Task<(string Icon, IReadOnlyList<string> Screenshots)> LoadImagesAsync(
        string destPath,
        string iconUrl,
        IReadOnlyList<string> screenshotUrls,
        CancellationToken cancellationToken = default);
}
