using System.Diagnostics;
using System.Management;
using System.Runtime.Versioning;
using Launcher.Core.Hardware;

namespace Launcher.Infrastructure.Hardware;

/// <summary>
/// Shows Windows' on-screen keyboard when WMI lists no physical keyboard.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsVirtualKeyboardService : IVirtualKeyboardService
{
    public bool IsPhysicalConnected()
    {
        using var searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_Keyboard");
        using var keyboards = searcher.Get();
        return keyboards.Cast<ManagementBaseObject>().Any();
    }

    public void ShowVirtual()
    {
        using var process = Process.Start(new ProcessStartInfo("osk.exe") { UseShellExecute = true });
    }
}
