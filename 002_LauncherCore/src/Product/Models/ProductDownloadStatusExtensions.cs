using Launcher.Core.Net;

namespace Launcher.Core.Product.Models
{
    public static class ProductDownloadStatusExtensions
    {
        public static bool IsRunning(this ProductDownloadStatus value) =>
            value is ProductDownloadStatus.Starting or ProductDownloadStatus.Downloading;

        public static bool IsDiskError(this ProductDownloadStatus value) => value is
            ProductDownloadStatus.DiskError or
            ProductDownloadStatus.DiskPermissionError or
            ProductDownloadStatus.DiskOverFlowError;

        public static bool IsNetError(this ProductDownloadStatus value) =>
            value is ProductDownloadStatus.NetError or ProductDownloadStatus.InvalidConfig;

        public static bool IsError(this ProductDownloadStatus value) => value is
            ProductDownloadStatus.WrongChecksum or
            ProductDownloadStatus.UnknownException ||
            value.IsDiskError() ||
            value.IsNetError();
    }
}
