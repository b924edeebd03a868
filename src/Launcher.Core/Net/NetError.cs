using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;

namespace Launcher.Core.Net;

public sealed record NetError(NetErrorCode Code);

public static class NetErrorHandler
{
    /// <summary>
    /// Maps an HTTP status, socket or time-out failure to a NetError; any other exception is left
    /// to the caller.
    /// </summary>
    public static bool TryHandle(Exception exception, ILogger logger, out NetError error)
    {
        NetErrorCode? code = exception switch
        {
            TaskCanceledException { InnerException: TimeoutException } => NetErrorCode.Timeout,
            TimeoutException => NetErrorCode.Timeout,
            HttpRequestException { StatusCode: HttpStatusCode.NotFound } => NetErrorCode.NotFound,
            HttpRequestException { StatusCode: HttpStatusCode.Forbidden or HttpStatusCode.Unauthorized } => NetErrorCode.Forbidden,
            HttpRequestException { StatusCode: HttpStatusCode.RequestTimeout or HttpStatusCode.GatewayTimeout } => NetErrorCode.Timeout,
            HttpRequestException { StatusCode: >= HttpStatusCode.InternalServerError } => NetErrorCode.ServiceUnavailable,
            HttpRequestException { InnerException: SocketException socket } => FromSocket(socket.SocketErrorCode),
            SocketException socket => FromSocket(socket.SocketErrorCode),
            HttpRequestException { InnerException: IOException } or IOException { InnerException: SocketException } => NetErrorCode.ConnectionReset,
            _ => null
        };

        error = new NetError(code ?? default);
        if (code is null)
        {
            return false;
        }

        logger.LogWarning(exception, "Net error: {Code}", code);
        return true;
    }

    private static NetErrorCode? FromSocket(SocketError error) => error switch
    {
        SocketError.HostNotFound or SocketError.NoData or SocketError.TryAgain => NetErrorCode.HostNotFound,
        SocketError.NetworkUnreachable or SocketError.HostUnreachable or SocketError.NetworkDown => NetErrorCode.NetworkUnreachable,
        SocketError.ConnectionRefused => NetErrorCode.ServiceUnavailable,
        SocketError.ConnectionReset or SocketError.ConnectionAborted or SocketError.Shutdown => NetErrorCode.ConnectionReset,
        SocketError.TimedOut => NetErrorCode.Timeout,
        _ => null
    };
}
