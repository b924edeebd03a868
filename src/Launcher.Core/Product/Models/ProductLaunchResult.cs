/*
 * Holds the outcome of a launch attempt. Static factories pair each status with the only data it
 * carries: a license result for InvalidLicense, a Process for Launched and AlreadyRunning, and a
 * message for generic failures.
 */
using System;
using System.Diagnostics;
using Launcher.Core.License;

namespace Launcher.Core.Product.Models
{
    public sealed class ProductLaunchResult : IDisposable
    {
        public readonly ProductLaunchStatus Status;
        public readonly LicenseValidationResult LicenseValidationResult;
        public readonly Process Process;

        /// <summary>
        /// An already running instance counts as success, so callers handle it the same as a fresh
        /// launch.
        /// </summary>
        public bool IsSuccess => Status is ProductLaunchStatus.Launched or ProductLaunchStatus.AlreadyRunning;

        private ProductLaunchResult(
            ProductLaunchStatus status,
            string message,
            LicenseValidationResult licenseValidationResult,
            Process process)
        {
            Status = status;
            Message = message;
            LicenseValidationResult = licenseValidationResult;
            Process = process;
        }

        public string Message { get; private set; }

        public static ProductLaunchResult InvalidLicense(LicenseValidationResult result) =>
            new ProductLaunchResult(ProductLaunchStatus.InvalidLicense, null, result, null);

        public static ProductLaunchResult Failed(ProductLaunchStatus status, string message = null) =>
            new ProductLaunchResult(status, message, null, null);

        public static ProductLaunchResult Cancelled() =>
            new ProductLaunchResult(ProductLaunchStatus.Cancelled, null, null, null);

        public static ProductLaunchResult AlreadyRunning(Process process) =>
            new ProductLaunchResult(ProductLaunchStatus.AlreadyRunning, null, null, process);

        public static ProductLaunchResult Launched(Process process) =>
            new ProductLaunchResult(ProductLaunchStatus.Launched, null, null, process);

        /// <summary>
        /// Releases the Process object's handle if one is held. Disposing a Process does not
        /// terminate the process itself.
        /// </summary>
        public void Dispose() => Process?.Dispose();
    }
}
