namespace Launcher.Core.Product.Models
{
    public static class ProductInstallationStatusExtensions
    {
        public static bool IsRunning(this ProductInstallationStatus value) => value is
            ProductInstallationStatus.Starting or
            ProductInstallationStatus.Installing or
            ProductInstallationStatus.InstallationFinalize;

        public static bool IsError(this ProductInstallationStatus value) => value is
            ProductInstallationStatus.ManifestInvalid or
            ProductInstallationStatus.PathInvalid or
            ProductInstallationStatus.Unresolved ||
            value.IsDiskError();

        public static bool IsDiskError(this ProductInstallationStatus value) => value is
            ProductInstallationStatus.DirectoryCreationFailed or
            ProductInstallationStatus.WriteFailed or
            ProductInstallationStatus.PermissionDenied or
            ProductInstallationStatus.ChecksumMismatch or
            ProductInstallationStatus.ApplyFailed;
    }
}
