/*
 * Launcher self-update info: latest and minimum versions, download URL, and optional release
 * notes.
 */
namespace Launcher.Shared.Contracts;

public sealed record SelfVersionInfoDto(
    string LatestVersion,
    string MinVersion,
    string DownloadUrl,
    string? ReleaseNotes = null);
