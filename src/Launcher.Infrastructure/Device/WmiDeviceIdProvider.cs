/*
 * Builds a device id from the first non-blank SerialNumber of three WMI classes, joined and hashed
 * with SHA-1 into lowercase hex.
 */
using System.Management;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;

using Launcher.Core.Device;

namespace Launcher.Infrastructure.Device;

[SupportedOSPlatform("windows")]
public sealed class WmiDeviceIdProvider : IDeviceIdProvider
{
    public string Get()
    {
        // Joined without separators; a class with no usable serial adds an empty string, so an id
        // is still produced.
        string hardwareData = ReadProperty("Win32_BaseBoard")
            + ReadProperty("Win32_BIOS")
            + ReadProperty("Win32_OperatingSystem");

        // SHA-1 yields 20 bytes, so the result is always 40 hex characters.
        return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(hardwareData))).ToLowerInvariant();
    }

    private static string ReadProperty(string className)
    {
        using ManagementObjectSearcher searcher = new(
            $"SELECT SerialNumber FROM {className}");

        using ManagementObjectCollection values = searcher.Get();

        // Returns on the first instance with a non-blank serial; any later instances are ignored.
        foreach (ManagementBaseObject value in values)
        {
            string? data = value.Properties["SerialNumber"]?.Value?.ToString();

            if (!string.IsNullOrWhiteSpace(data))
            {
                return data.Trim();
            }
        }

        // Reached when no instance has a usable serial.
        return string.Empty;
    }
}
