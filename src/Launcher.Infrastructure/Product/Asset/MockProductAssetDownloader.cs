using Launcher.Core.Product.Services;
using Launcher.Infrastructure.Configuration;
using Microsoft.Extensions.Options;

namespace Launcher.Infrastructure.Product.Asset;

public class MockProductAssetDownloader : IProductAssetDownloader
{
	public MockProductAssetDownloader(IOptions<ProductStorageOptions> storageOptions)
	{
		_storageOptions = storageOptions.Value;
	}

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

	private string GetProductRootPath(string productCode)
		=> Path.Combine(Environment.ExpandEnvironmentVariables(_storageOptions.CacheRootPath.Replace('/', Path.DirectorySeparatorChar)), productCode);

	private readonly ProductStorageOptions _storageOptions;
}
