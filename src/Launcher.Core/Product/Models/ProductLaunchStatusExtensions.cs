/*
 * Decides which launch status values mean the launch failed, as one extension check that callers
 * can use instead of listing the codes.
 */
namespace Launcher.Core.Product.Models
{
    public static class ProductLaunchStatusExtensions
    {
        /// <summary>
        /// Any value not in this list returns false, and UpdateForced counts as a failure just like
        /// the license and executor codes.
        /// </summary>
        public static bool IsError(this ProductLaunchStatus value) => value is
            ProductLaunchStatus.InvalidLicense or
            ProductLaunchStatus.InfoNotFound or
            ProductLaunchStatus.ExecutorNotFound or
            ProductLaunchStatus.BadExecutor or
            ProductLaunchStatus.ProcessNotStarted or
            ProductLaunchStatus.LicensePathUnresolved or
            ProductLaunchStatus.AccessDenied or
            ProductLaunchStatus.UnknownError or
            ProductLaunchStatus.UpdateForced;
    }
}
