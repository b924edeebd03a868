/*
 * Tracks one installation's progress and final outcome, including the checks that run before any
 * files are written. Callers pass the path validation and resolve results through the Check
 * methods. A non-success result there marks the handle failed and returns false, so the caller can
 * stop early. Succeeded, Failed and Cancelled share one completion source, so only the first of
 * them changes Status. Result then exposes the manifest only on success.
 */
using System;
using System.Threading.Tasks;
using Reactive.Bindings;

namespace Launcher.Core.Product.Models
{
    public sealed class ProductInstallationHandle : IDisposable
    {
        public readonly ReactivePropertySlim<ProductInstallationStatus> Status =
            new ReactivePropertySlim<ProductInstallationStatus>(ProductInstallationStatus.Idle);

        public readonly ReactivePropertySlim<long> TotalBytes = new ReactivePropertySlim<long>(0);
        public readonly ReactivePropertySlim<long> InstalledBytes = new ReactivePropertySlim<long>(0);
        public readonly ReactivePropertySlim<int> Percent = new ReactivePropertySlim<int>(0);

        public string Message { get; private set; }
        public ProductDestPathValidationResult PathValidationResult { get; private set; }
        public ProductInstallationResolveResult ResolveResult { get; private set; }

        /// <summary>
        /// Returns null after Failed, which completes with null, and after Cancelled, which leaves
        /// the task cancelled rather than completed successfully.
        /// </summary>
        public ProductInstallationManifest Result =>
            _tcs.Task.IsCompletedSuccessfully ? _tcs.Task.Result : null;

        private readonly TaskCompletionSource<ProductInstallationManifest> _tcs =
            new TaskCompletionSource<ProductInstallationManifest>(TaskCreationOptions.RunContinuationsAsynchronously);

        public void Dispose()
        {
            this.Status.Dispose();
            this.TotalBytes.Dispose();
            this.InstalledBytes.Dispose();
            this.Percent.Dispose();
        }

        public void Succeeded(ProductInstallationManifest result)
        {
            if (!_tcs.TrySetResult(result)) return;
            Status.Value = ProductInstallationStatus.Succeeded;
        }

        /// <summary>
        /// Any later outcome call is a no-op once this has settled the handle, because it goes
        /// through the same completion source.
        /// </summary>
        public void Failed(ProductInstallationStatus status, string message = null)
        {
            if (!_tcs.TrySetResult(null)) return;
            Status.Value = status;
            Message = message;
        }

        public bool CheckPathValidationResult(ProductDestPathValidationResult result)
        {
            // The result is stored even when valid, so callers can inspect it either way.
            PathValidationResult = result;
            switch (result.Status)
            {
                case ProductDestPathValidationStatus.Valid:
                    return true;
                default:
                    // If the handle is already settled, this Failed call changes nothing, but the
                    // method still returns false.
                    Failed(ProductInstallationStatus.PathInvalid, result.Message);
                    return false;
            }
        }

        public bool CheckResolveResult(ProductInstallationResolveResult result)
        {
            // As with path validation, the result is kept whatever its status. Any status other
            // than Succeeded maps to Unresolved, carrying the result's message.
            ResolveResult = result;
            switch (result.Status)
            {
                case ProductInstallationResolveStatus.Succeeded:
                    return true;
                default:
                    Failed(ProductInstallationStatus.Unresolved, result.Message);
                    return false;
            }
        }

        public void Cancelled()
        {
            if (!_tcs.TrySetCanceled()) return;
            Status.Value = ProductInstallationStatus.Cancelled;
        }
    }
}
