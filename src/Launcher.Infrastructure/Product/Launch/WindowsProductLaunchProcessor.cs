/*
 * Starts a product executable on Windows unless a process from that exact path is already running,
 * and reports the outcome as a ProductLaunchResult. Launch and IsLaunched both rely on
 * FindProcess, which narrows running processes by file name and then by main module path. Win32
 * start failures become ProductLaunchStatus values, logged at a level suited to each case.
 */
using System.Diagnostics;
using System.Runtime.Versioning;
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Services;
using Microsoft.Extensions.Logging;
using Process = System.Diagnostics.Process;

namespace Launcher.Infrastructure.Product.Launch;

[SupportedOSPlatform("windows")]
public class WindowsProductLaunchProcessor : IProductLaunchProcessor
{
    private readonly ILogger<WindowsProductLaunchProcessor> _logger;

    public WindowsProductLaunchProcessor(ILogger<WindowsProductLaunchProcessor> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Start failures return a status instead of throwing: a missing file, a running instance, a
    /// null process and each Win32Exception map to results, while other exception types propagate.
    /// </summary>
    public ProductLaunchResult Launch(string path, string licensePath)
    {
        try
        {
            // A file removed after this check still ends as ExecutorNotFound through native error 2.
            if (!File.Exists(path))
            {
                return ProductLaunchResult.Failed(ProductLaunchStatus.ExecutorNotFound);
            }

            // Checked first, so a second launch hands back the running instance rather than
            // starting a duplicate.
            var existing = FindProcess(path);
            if (existing != null)
            {
                return ProductLaunchResult.AlreadyRunning(existing);
            }

            // The program starts directly rather than through the shell, from its own folder. A
            // null directory becomes empty, which keeps the current directory.
            var startInfo = new ProcessStartInfo(path)
            {
                WorkingDirectory = Path.GetDirectoryName(path) ?? string.Empty,
                UseShellExecute = false,
            };

            _logger.LogInformation("Launching: {Path}", path);

            var process = Process.Start(startInfo);
            if (process == null)
            {
                return ProductLaunchResult.Failed(ProductLaunchStatus.ProcessNotStarted);
            }

            return ProductLaunchResult.Launched(process);
        }
        catch (System.ComponentModel.Win32Exception ex)
        {
            // Any native code not listed here becomes UnknownError and is logged as critical.
            switch (ex.NativeErrorCode)
            {
                case 2: // ERROR_FILE_NOT_FOUND
                    _logger.LogError(ex, "Executor not found: {Path}", path);
                    return ProductLaunchResult.Failed(ProductLaunchStatus.ExecutorNotFound);

                case 5: // ERROR_ACCESS_DENIED
                    _logger.LogWarning(ex, "Access denied: {Path}", path);
                    return ProductLaunchResult.Failed(ProductLaunchStatus.AccessDenied);

                case 193: // ERROR_BAD_EXE_FORMAT
                case 1155: // ERROR_NO_ASSOCIATION
                    _logger.LogError(ex, "Bad executor: {Path}", path);
                    return ProductLaunchResult.Failed(ProductLaunchStatus.BadExecutor);

                case 1223: // ERROR_CANCELLED (UAC)
                    _logger.LogDebug(ex, "User cancelled: {Path}", path);
                    return ProductLaunchResult.Failed(ProductLaunchStatus.UserCancelled);

                default:
                    _logger.LogCritical(ex, "Unknown error: {Path}", path);
                    return ProductLaunchResult.Failed(ProductLaunchStatus.UnknownError);
            }
        }
    }

    public bool IsLaunched(string path)
    {
        // Disposed at once, because only existence matters here.
        using var process = FindProcess(path);
        return process != null;
    }

    /// <summary>
    /// The caller owns and must dispose the returned Process, and every other Process fetched here
    /// is disposed. For example, C:\Apps\tool.exe looks up processes named "tool" and matches only
    /// one whose main module is that path, ignoring case.
    /// </summary>
    private Process? FindProcess(string path)
    {
        var processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(path));
        foreach (var process in processes)
        {
            try
            {
                // Reading MainModule can throw for processes that cannot be inspected or have
                // exited, and those are skipped after a trace log.
                if (string.Equals(process.MainModule?.FileName, path, StringComparison.OrdinalIgnoreCase))
                {
                    // Processes after the match were never visited, so they are disposed here.
                    // Earlier ones were already disposed at the end of the loop.
                    foreach (var other in processes.SkipWhile(p => p != process).Skip(1))
                    {
                        other.Dispose();
                    }
                    return process;
                }
            }
            catch (Exception exception)
            {
                _logger.LogTrace(exception, "Reading process info error: {Path}", path);
            }

            process.Dispose();
        }

        return null;
    }
}
