/*
 * Sorts download status values into running, disk-error, network-error and general-error groups as
 * extension methods, so callers can test a status with one call.
 */
using Launcher.Core.Net;

namespace Launcher.Core.Product.Models
{
    public static class ProductDownloadStatusExtensions
    {
        public static bool IsRunning(this ProductDownloadStatus value) =>
            value is ProductDownloadStatus.Downloading;

        public static bool IsDiskError(this ProductDownloadStatus value) => value is
            ProductDownloadStatus.DiskFull or
            ProductDownloadStatus.IOSharingOrLockViolation or
            ProductDownloadStatus.IOAccessDenied;

        public static bool IsNetError(this ProductDownloadStatus value) =>
            value is ProductDownloadStatus.NetError;

        /// <summary>
        /// The pattern binds before ||, so this reads as checksum, range or unknown failure, or any
        /// disk error, or the network error; Downloading matches none of these.
        /// </summary>
        public static bool IsError(this ProductDownloadStatus value) => value is
            ProductDownloadStatus.WrongChecksum or
            ProductDownloadStatus.HttpRangeNotSatisfiable or
            ProductDownloadStatus.UnknownException ||
            value.IsDiskError() ||
            value.IsNetError();
    }
}
