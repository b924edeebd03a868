/*
 * Groups installation status values into in-progress and error sets, and IsError reuses
 * IsDiskError so every disk-related code also counts as an error.
 */
namespace Launcher.Core.Product.Models
{
    public static class ProductInstallationStatusExtensions
    {
        /// <summary>
        /// Any of the three phases (preparing, installing or finalizing) reports as running.
        /// </summary>
        public static bool IsRunning(this ProductInstallationStatus value) => value is
            ProductInstallationStatus.Preparing or
            ProductInstallationStatus.Installing or
            ProductInstallationStatus.Finalizing;

        public static bool IsError(this ProductInstallationStatus value) => value is
            ProductInstallationStatus.PathInvalid or
            ProductInstallationStatus.Unresolved or
            ProductInstallationStatus.UnknownException ||
            value.IsDiskError();

        /// <summary>
        /// Missing or unready disks count as disk errors alongside full, locked or access-denied
        /// ones, so all five also make IsError true.
        /// </summary>
        public static bool IsDiskError(this ProductInstallationStatus value) => value is
            ProductInstallationStatus.DiskFull or
            ProductInstallationStatus.SharingOrLockViolation or
            ProductInstallationStatus.AccessDenied or
            ProductInstallationStatus.DiskNotFound or
            ProductInstallationStatus.DiskNotReady;
    }
}
