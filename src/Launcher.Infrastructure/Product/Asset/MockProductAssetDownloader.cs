/*
 * Fakes image downloading by treating each URL as a local file path and copying it into the
 * destination folder, keeping the source extension. The copies are named icon and screenshot_0,
 * screenshot_1 and so on, and their paths are returned as an already completed task.
 */
using Launcher.Core.Product.Services;

namespace Launcher.Infrastructure.Product.Asset;

public class MockProductAssetDownloader : IProductAssetDownloader
{
	public Task<(string Icon, IReadOnlyList<string> Screenshots)> LoadImagesAsync(
		string destPath,
		string iconUrl,
		IReadOnlyList<string> screenshotUrls,
		CancellationToken cancellationToken = default)
	{
		Directory.CreateDirectory(destPath);

		var iconPath = CopyFile(iconUrl, Path.Combine(destPath, "icon"));
		var screenshotPaths = screenshotUrls
			.Select((u, i) => CopyFile(u, Path.Combine(destPath, $"screenshot_{i}")))
			.ToArray();

		return Task.FromResult((iconPath, (IReadOnlyList<string>)screenshotPaths));
	}

	private string CopyFile(string sourcePath, string destPathWithoutExtension)
	{
		var ext = Path.GetExtension(sourcePath);
		var destPath = destPathWithoutExtension + ext;
		File.Copy(sourcePath, destPath, overwrite: true);

		return destPath;
	}
}
