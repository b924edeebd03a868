/*
 * Options bound from the LicenseStorage section; either path stays null when it is not configured.
 */
namespace Launcher.Security.License;

public sealed class LicenseStorageOptions
{
    public const string SECTION_NAME = "LicenseStorage";
    
    public string? PrimaryStoragePath { get; set; }
    public string? LegacyWindowsStoragePath { get; set; }
}
