/*
 * Tracks one download's live progress and final outcome, and lets the caller report that outcome
 * exactly once. Progress values are pushed into the reactive properties as the transfer runs. The
 * first call to Succeeded, either Failed overload or Cancelled settles the internal completion
 * source and publishes the matching Status. Later calls see the settle attempt fail and return
 * without changing anything.
 */
using System;
using System.Threading.Tasks;
using Launcher.Core.Net;
using Reactive.Bindings;

namespace Launcher.Core.Product.Models
{
    public sealed class ProductDownloadHandle : IDisposable
    {
        public readonly ReactivePropertySlim<ProductDownloadStatus> Status =
            new ReactivePropertySlim<ProductDownloadStatus>(ProductDownloadStatus.Idle);

        public readonly ReactivePropertySlim<long> TotalBytes = new ReactivePropertySlim<long>(0);
        public readonly ReactivePropertySlim<long> ReceivedBytes = new ReactivePropertySlim<long>(0);
        public readonly ReactivePropertySlim<double> BytesPerSecond = new ReactivePropertySlim<double>(0);
        public readonly ReactivePropertySlim<int> Percent = new ReactivePropertySlim<int>(0);

        public string Message { get; private set; }
        public NetError NetError { get; private set; }

        /// <summary>
        /// Settling this source is the once-only gate for every outcome method.
        /// RunContinuationsAsynchronously keeps awaiters of its task from running inline inside the
        /// caller's settle call.
        /// </summary>
        private readonly TaskCompletionSource<string> _tcs =
            new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

        public void Succeeded(string result)
        {
            // Status is written only after the settle succeeds, so a late call cannot overwrite an
            // earlier outcome.
            if (!_tcs.TrySetResult(result)) return;
            Status.Value = ProductDownloadStatus.Succeeded;
        }

        public void Failed(ProductDownloadStatus status, string message = null)
        {
            // A failure completes the source with a null result rather than a fault. Message is
            // kept only when this call wins the race.
            if (!_tcs.TrySetResult(null)) return;
            Status.Value = status;
            Message = message;
        }

        public void Failed(NetError netError)
        {
            // The NetError outcome is recorded only if nothing has settled the handle yet.
            if (!_tcs.TrySetResult(null)) return;
            Status.Value = ProductDownloadStatus.NetError;
            NetError = netError;
        }

        public void Cancelled()
        {
            if (!_tcs.TrySetCanceled()) return;
            Status.Value = ProductDownloadStatus.Cancelled;
        }

        public void Dispose()
        {
            this.Status.Dispose();
            this.TotalBytes.Dispose();
            this.ReceivedBytes.Dispose();
            this.BytesPerSecond.Dispose();
            this.Percent.Dispose();
        }
    }
}
