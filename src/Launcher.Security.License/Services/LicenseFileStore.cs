/*
 * Writes licence XML to disk and reads it back, with GetPath building every path. Saving goes only
 * to the primary folder, while loading goes through ResolvePathAsync, so a licence found in the
 * legacy folder is read there but never written there.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Launcher.Security.License.Services;

/// <summary>
/// Keeps one licence file a product: "&lt;code&gt;.lic" under LicenseStorage:PrimaryStoragePath. A
/// licence that an older launcher saved as "&lt;name&gt;.lic" under LegacyWindowsStoragePath is still
/// found when the primary one is missing.
/// </summary>
public sealed class LicenseFileStore(IOptions<LicenseStorageOptions> options, ILogger<LicenseFileStore> logger) : ILicenseFileStore
{
    private readonly LicenseStorageOptions _options = options.Value;

    public async Task<string> SaveAsync(string productCode, string licenseXml, CancellationToken cancellationToken = default)
    {
        var path = GetPath(_options.PrimaryStoragePath, productCode)
                   ?? throw new InvalidOperationException("LicenseStorage:PrimaryStoragePath is not set");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        await File.WriteAllTextAsync(path, licenseXml, cancellationToken);
        logger.LogInformation("License saved: {Path}", path);
        return path;
    }

    public async Task<string> LoadAsync(string productCode, string productName, CancellationToken cancellationToken = default)
    {
        var path = await ResolvePathAsync(productCode, productName, cancellationToken);
        // When neither file exists this returns null despite the non-nullable return type, so
        // callers must check for it; a file that exists but can't be read still throws.
        return path == null ? null! : await File.ReadAllTextAsync(path, cancellationToken);
    }

    public Task<string> ResolvePathAsync(string productCode, string productName, CancellationToken cancellationToken = default)
    {
        // A blank root or name turns that candidate into null, which File.Exists reports as false.
        // The primary file wins when both exist.
        var path = new[] { GetPath(_options.PrimaryStoragePath, productCode), GetPath(_options.LegacyWindowsStoragePath, productName) }
            .FirstOrDefault(File.Exists);
        return Task.FromResult(path!);
    }

    /// <summary>
    /// Forward slashes become the platform separator and %VAR% references are expanded, so root
    /// "%APPDATA%/L" with name "A" gives the expanded folder, then L, then "A.lic".
    /// </summary>
    private static string? GetPath(string? root, string? name) =>
        string.IsNullOrWhiteSpace(root) || string.IsNullOrWhiteSpace(name)
            ? null
            : Path.Combine(Environment.ExpandEnvironmentVariables(root.Replace('/', Path.DirectorySeparatorChar)), name + ".lic");
}
