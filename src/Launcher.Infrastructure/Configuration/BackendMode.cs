/*
 * Two-value choice, Mock or Real, held by BackendOptions.Mode and
 * ProductBackendOptions.DownloaderMode.
 */
namespace Launcher.Infrastructure.Configuration;

public enum BackendMode
{
    Mock,
    Real
}
