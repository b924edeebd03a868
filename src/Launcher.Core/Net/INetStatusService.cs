/*
 * Network status contract: a reactive connection flag for bindings, an on-demand async check, and
 * codes for network error kinds.
 */
using Reactive.Bindings;

namespace Launcher.Core.Net;

public interface INetStatusService
{
    IReadOnlyReactiveProperty<bool> IsConnected { get; }

    Task<bool> CheckAsync(
        CancellationToken cancellationToken = default);
}

public enum NetErrorCode
{
    NotFound,
    Forbidden,
    ServiceUnavailable,
    HostNotFound,
    NetworkUnreachable,
    ConnectionReset,
    Timeout
}
