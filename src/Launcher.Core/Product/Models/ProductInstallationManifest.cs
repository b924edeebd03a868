/*
 * Records the install root, the executable path and the install time in UTC.
 */
namespace Launcher.Core.Product.Models;

public sealed record ProductInstallationManifest(string RootPath, string ExePath, DateTimeOffset InstalledAtUtc);
