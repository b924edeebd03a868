/*
 * Installation lifecycle: stages from Idle to Finalizing, then success, cancellation, or a
 * specific disk, path or resolve failure.
 */
using Semver;

namespace Launcher.Core.Product.Models;

public enum ProductInstallationStatus
{
    Idle,
    Preparing,
    Installing,
    Finalizing,
    Succeeded,
    Cancelled,
    DiskFull,
    SharingOrLockViolation,
    AccessDenied,
    DiskNotFound,
    DiskNotReady,
    PathInvalid,
    Unresolved,
    UnknownException
}
