/*
 * Error categories for API failures; Unknown is zero, the enum's default value.
 */
namespace Launcher.Shared.Contracts;

public enum ApiErrorCode
{
    Unknown = 0,
    Unauthorized = 1,
    Forbidden = 2,
    NotFound = 3,
    Conflict = 4,
    NetworkUnavailable = 5,
    Timeout = 6
}
