/*
 * Immutable record of latest and minimum semantic versions, download URL and optional release
 * notes.
 */
using Semver;
using System.Text.Json.Serialization;

namespace Launcher.Core.SelfUpdate;

public sealed record SelfVersionInfo(SemVersion LatestVersion, SemVersion MinVersion, string DownloadUrl, string? ReleaseNotes = null);
