using Semver;

namespace Launcher.Core.Product.Models;

/// <summary>
/// What the backend says of one product; Categories is None for a product that names none.
/// </summary>
public sealed record ProductRemoteInfo(
    string Code,
    string Name,
    LocStrings LocNames,
    SemVersion LatestVersion,
    SemVersion MinVersion,
    long Size,
    string Checksum,
    LocStrings Description,
    IReadOnlyList<string> ScreenshotUrls,
    string IconUrl,
    string DownloadUrl,
    ProductCategories Categories = ProductCategories.None);
