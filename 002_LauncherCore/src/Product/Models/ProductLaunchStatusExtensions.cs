namespace Launcher.Core.Product.Models
{
    public static class ProductLaunchStatusExtensions
    {
        public static bool IsError(this ProductLaunchStatus value) => value is
            ProductLaunchStatus.InvalidLicense or
            ProductLaunchStatus.InstallationRequired or
            ProductLaunchStatus.ExecutableNotFound or
            ProductLaunchStatus.EntryPointNotFound or
            ProductLaunchStatus.ProcessStartFailed or
            ProductLaunchStatus.UnknownError or
            ProductLaunchStatus.UpdateRequired or
            ProductLaunchStatus.DeploymentInProgress or
            ProductLaunchStatus.UpdateCheckFailed or
            ProductLaunchStatus.Unknown;
    }
}
