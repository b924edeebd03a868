/*
 * Named Windows error codes stored as signed 32-bit integers. The unchecked casts let hex values
 * above int.MaxValue compile as int constants.
 */
namespace Launcher.Core;

public static class WindowsErrorCodes
{
    public const int DISK_FULL = unchecked((int)0x80070070);
    public const int HANDLE_DISK_FULL = unchecked((int)0x80070027);
    public const int SHARING_VIOLATION = unchecked((int)0x80070020);
    public const int LOCK_VIOLATION = unchecked((int)0x80070021);
    public const int ACCESS_DENIED = unchecked((int)0x80070005);
}
