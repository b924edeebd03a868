/*
 * Download states: progress stages first, then success, cancellation, or a specific checksum,
 * disk, I/O or network failure.
 */
namespace Launcher.Core.Product.Models;

public enum ProductDownloadStatus
{
    Idle,
    Downloading,
    VerifyingChecksum,
    Succeeded,
    Cancelled,
    WrongChecksum,
    DiskFull,
    IOSharingOrLockViolation,
    IOAccessDenied,
    NetError,
    HttpRangeNotSatisfiable,
    UnknownException
}
