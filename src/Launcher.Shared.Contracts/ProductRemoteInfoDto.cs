/*
 * Remote catalog entry for a product, with version bounds, size, checksum, download and image
 * URLs, and localized names and descriptions in dictionaries.
 */
using System.Collections.Generic;

namespace Launcher.Shared.Contracts;

/// <summary>
/// Categories is the only optional parameter and defaults to null.
/// </summary>
public sealed record ProductRemoteInfoDto(
    string ProductCode,
    string Name,
    IReadOnlyDictionary<string, string> LocNames,
    string LatestVersion,
    string MinVersion,
    long Size,
    string Checksum,
    IReadOnlyDictionary<string, string> Descriptions,
    IReadOnlyList<string> ScreenshotUrls,
    string IconUrl,
    string DownloadUrl,
    string? Categories = null);
