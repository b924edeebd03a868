/*
 * Filesystem locations from the "ProductStorage" section; every path defaults to an empty string,
 * so unset values are never null.
 */
namespace Launcher.Infrastructure.Configuration;

public sealed class ProductStorageOptions
{
    public const string SECTION_NAME = "ProductStorage";

    public string InstallManifestsPath { get; set; } = string.Empty;
    public string ProductsRootPath { get; set; } = string.Empty;
    public string BuildManifestRelativePath { get; set; } = string.Empty;
    public string DownloadsRootPath { get; set; } = string.Empty;
    public string CacheRootPath { get; set; } = string.Empty;
}
