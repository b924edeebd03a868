/*
 * Keeps a per-product on-disk cache of localized names, descriptions, icon and screenshots under a
 * configurable root folder. CacheAsync wipes the product folder, writes the two localized maps as
 * JSON, hands image fetching to the asset downloader, then pushes the result to Cached
 * subscribers. GetAsync rebuilds the same record by scanning the folder for image files and
 * reading the JSON back, and IsCached judges completeness from that record. File names are the
 * contract between the two sides: images must be named icon or screenshot* with a known image
 * extension to be found again.
 */
using System.Reactive.Subjects;
using System.Text.Json;
using Launcher.Core.Product;
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Services;
using Launcher.Infrastructure.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Launcher.Infrastructure.Product.Asset;

public sealed class ProductAssetStore : IProductAssetStore
{
	public ProductAssetStore(
		IOptions<ProductStorageOptions> storageOptions,
		IProductAssetDownloader assetDownloader,
		ILogger<ProductAssetStore> logger)
	{
		_storageOptions = storageOptions.Value;
		_assetDownloader = assetDownloader;
		_logger = logger;
	}

	public IObservable<(string Code, ProductAssets Assets)> Cached => _cached;

	public async Task<ProductAssets> CacheAsync(ProductRemoteInfo remoteInfo,
		CancellationToken cancellationToken = default)
	{
		_logger.LogInformation("Caching assets: {ProductCode}", remoteInfo.Code);

		var rootPath = GetProductRootPath(remoteInfo.Code);
		// Deleting first keeps files from an earlier version, such as extra screenshots, from
		// mixing with the new set.
		if (Directory.Exists(rootPath))
			Directory.Delete(rootPath, true);
		Directory.CreateDirectory(rootPath);

		var productCode = remoteInfo.Code;
		await WriteLocTextsAsync(GetLocNamesPath(productCode), remoteInfo.LocNames.Map, cancellationToken);
		await WriteLocTextsAsync(GetDescriptionPath(productCode), remoteInfo.Description.Map, cancellationToken);

		var (iconPath, screenshotPaths) = await _assetDownloader.LoadImagesAsync(rootPath, remoteInfo.IconUrl,
			remoteInfo.ScreenshotUrls, cancellationToken);

		var result = new ProductAssets(remoteInfo.LocNames, remoteInfo.Description, iconPath, screenshotPaths);
		// Subscribers are notified only after every file is written; an exception earlier skips
		// the notification and leaves whatever was already written in the folder.
		_cached.OnNext((productCode, result));
		_logger.LogInformation("Cached assets: {ProductCode}", remoteInfo.Code);

		return result;
	}

	public async Task<bool> IsCached(string productCode, CancellationToken cancellationToken = default)
	{
		var assets = await GetAsync(productCode, cancellationToken);

		// Cached means a description file, an icon and at least one screenshot were found; the
		// localized names are not required.
		return assets.Description is not null && assets.IconPath is not null &&
		       assets.ScreenshotPaths is { Count: > 0 };
	}

	public async Task<ProductAssets> GetAsync(string productCode, CancellationToken cancellationToken = default)
	{
		var screenshotPaths = new List<string>();

		try
		{
			var rootPath = GetProductRootPath(productCode);
			if (!Directory.Exists(rootPath))
			{
				return new ProductAssets(LocNames: null, Description: null, IconPath: null,
					ScreenshotPaths: screenshotPaths);
			}

			string? iconPath = null;

			// Only top-level files are scanned. If several icons exist, for example icon.png and
			// icon.jpg, the last one enumerated wins. Screenshot order follows enumeration order,
			// not the index in the file name.
			foreach (var filePath in Directory.EnumerateFiles(rootPath, "*.*", SearchOption.TopDirectoryOnly))
			{
				var ext = Path.GetExtension(filePath);
				if (!IMAGE_EXTENSIONS.Contains(ext, StringComparer.OrdinalIgnoreCase))
					continue;

				var name = Path.GetFileNameWithoutExtension(filePath);
				if (name.Equals("icon", StringComparison.OrdinalIgnoreCase))
					iconPath = filePath;
				else if (name.StartsWith("screenshot", StringComparison.OrdinalIgnoreCase))
					screenshotPaths.Add(filePath);
			}

			var locNames = await ReadLocStringsAsync(GetLocNamesPath(productCode), cancellationToken);
			var descriptions = await ReadLocStringsAsync(GetDescriptionPath(productCode), cancellationToken);

			return new ProductAssets(locNames, descriptions, iconPath, screenshotPaths);
		}
		catch (OperationCanceledException)
		{
		}
		catch (Exception ex)
		{
			_logger.LogCritical(ex, "Exception on getting product assets: {ProductCode}", productCode);
		}

		return new ProductAssets(LocNames: null, Description: null, IconPath: null, ScreenshotPaths: screenshotPaths);
	}

	private async Task WriteLocTextsAsync(string path, IReadOnlyDictionary<string, string> localizedTexts,
		CancellationToken cancellationToken)
	{
		var json = JsonSerializer.Serialize(localizedTexts, SERIALIZER_OPTIONS);
		await File.WriteAllTextAsync(path, json, cancellationToken);
	}

	private async Task<LocStrings?> ReadLocStringsAsync(string path, CancellationToken cancellationToken)
	{
		if (!File.Exists(path))
		{
			return null;
		}

		var json = await File.ReadAllTextAsync(path, cancellationToken);
		// A JSON null literal deserializes to null and is treated like a missing file.
		return JsonSerializer.Deserialize<Dictionary<string, string>>(json,
				SERIALIZER_OPTIONS) is { } map ? new LocStrings(map) : null;
	}

	private string GetProductRootPath(string productCode)
		=> Path.Combine(Environment.ExpandEnvironmentVariables(_storageOptions.CacheRootPath.Replace('/', Path.DirectorySeparatorChar)), productCode);

	private string GetDescriptionPath(string productCode)
		=> Path.Combine(GetProductRootPath(productCode), "descriptions.json");

	private string GetLocNamesPath(string productCode)
		=> Path.Combine(GetProductRootPath(productCode), "loc_names.json");

	private readonly Subject<(string productCode, ProductAssets assets)> _cached = new();
	private readonly ProductStorageOptions _storageOptions;
	private readonly IProductAssetDownloader _assetDownloader;
	private readonly ILogger<ProductAssetStore> _logger;

	private static readonly string[] IMAGE_EXTENSIONS = [".png", ".jpg", ".jpeg", ".webp"];

	/// <summary>
	/// Reading and writing share these options so the JSON files round-trip; output is indented.
	/// </summary>
	private static readonly JsonSerializerOptions SERIALIZER_OPTIONS = new(JsonSerializerDefaults.Web)
	{
		WriteIndented = true
	};
}
