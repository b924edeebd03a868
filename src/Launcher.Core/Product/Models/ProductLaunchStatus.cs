/*
 * Outcomes of launching a product, covering license, process, update and executor problems as well
 * as user cancellation.
 */
namespace Launcher.Core.Product.Models;

public enum ProductLaunchStatus
{
    Launched,
    AlreadyRunning,
    Cancelled,
    InvalidLicense,
    ProcessNotStarted,
    LicensePathUnresolved,
    UpdateForced,
    AccessDenied,
    ExecutorNotFound,
    BadExecutor,
    UserCancelled,
    InfoNotFound,
    UnknownError
}
