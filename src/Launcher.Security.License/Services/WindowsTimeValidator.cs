/*
 * Detects a clock that has moved backwards by keeping the time of the last passing check in the
 * current user's registry. The time is stored as DateTime binary text, protected with DPAPI for
 * the current user with fixed extra entropy. Each passing check overwrites it with the current
 * time.
 */
using System.Runtime.Versioning;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace Launcher.Security.License.Services;

[SupportedOSPlatform("windows")]
public class WindowsTimeValidator : ITimeValidator
{
    private const string REGISTRY_PATH = @"Software\Microsoft\Speech\Voices\Preferences";
    private const string REGISTRY_VALUE_NAME = "ConfigCache";
    
    private static readonly byte[] ENTROPY = "TimeValidationEntropy"u8.ToArray();

    public bool Validate()
    {
        var currentTime = DateTime.UtcNow;
        
        // A stored time later than now fails without being overwritten, so checks keep failing
        // until the clock passes it; for example, a stored 12:00 with the clock at 11:00 returns
        // false.
        if (GetLastSavedExecutionTime() > DateTime.UtcNow)
        {
            return false;
        }
        
        SaveExecutionTime(currentTime);
        return true;
    }

    private DateTime GetLastSavedExecutionTime()
    {
        using var key = Registry.CurrentUser.OpenSubKey(REGISTRY_PATH);
        
        // A missing key, a missing value or unparseable text returns one second ago, so a first
        // run passes and records the time.
        if (key == null)
        {
            return DateTime.UtcNow.AddSeconds(-1);
        }
        
        var encrypted = key.GetValue(REGISTRY_VALUE_NAME) as byte[];
        
        if (encrypted == null)
        {
            return DateTime.UtcNow.AddSeconds(-1);
        }
        
        // Unprotect throws if the data was not protected for this user with this entropy, and that
        // exception reaches the caller.
        var decrypted = ProtectedData.Unprotect(encrypted, ENTROPY, DataProtectionScope.CurrentUser);
        
        return long.TryParse(System.Text.Encoding.UTF8.GetString(decrypted), out var ticks) 
            ? DateTime.FromBinary(ticks) 
            : DateTime.UtcNow.AddSeconds(-1);
    }

    private void SaveExecutionTime(DateTime currentTime)
    {
        using var key = Registry.CurrentUser.CreateSubKey(REGISTRY_PATH);

        if (key is null)
        {
            throw new UnauthorizedAccessException("No access to registry");
        }
        
        var timeString = currentTime.ToBinary().ToString();
        var encrypted = ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes(timeString), ENTROPY, DataProtectionScope.CurrentUser);
        key.SetValue(REGISTRY_VALUE_NAME, encrypted, RegistryValueKind.Binary);
    }
}
