using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace Launcher.Core;

/// <summary>
/// Opens an address in the user's default browser or handler.
/// </summary>
public class UrlOpener(ILogger<UrlOpener> logger)
{
    public void Open(string url)
    {
        try
        {
            logger.LogInformation("Opening: {Url}", url);
            using var process = OperatingSystem.IsWindows()
                ? Process.Start(new ProcessStartInfo(url) { UseShellExecute = true })
                : Process.Start(OperatingSystem.IsMacOS() ? "open" : "xdg-open", url);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to open: {Url}", url);
        }
    }
}
