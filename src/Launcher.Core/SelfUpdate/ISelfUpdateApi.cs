/*
 * Asynchronously fetches version information used for self-update.
 */
namespace Launcher.Core.SelfUpdate;

public interface ISelfUpdateApi
{
    Task<SelfVersionInfo> GetVersionInfoAsync(
        CancellationToken cancellationToken = default);
}
