/*
 * Turns the deployment manager's current handle into bindable progress state for one deployment
 * view. Each newly emitted handle replaces the previous handle's merged download and installation
 * streams, which are reduced to a HandleValues snapshot on every change. Snapshots are applied on
 * the main thread, where the remaining time, visibility flags and a localized status message are
 * derived. The handle subscription lives until Dispose.
 */
using Avalonia;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Services;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using Application = Avalonia.Application;
using TimeSpan = System.TimeSpan;

namespace Launcher.App.ViewModels;

public sealed partial class ProductActiveDeploymentViewModel : ObservableObject, IDisposable
{
    [ObservableProperty] private bool _isBytesVisible;
    [ObservableProperty] private long _totalBytes;
    [ObservableProperty] private long _processedBytes;
    [ObservableProperty] private bool _isBytesPerSecondVisible;
    [ObservableProperty] private double _bytesPerSecond;
    [ObservableProperty] private TimeSpan _approximateTime;
    [ObservableProperty] private int _percent;
    [ObservableProperty] private bool _isActive;
    [ObservableProperty] private string _iconUrl = string.Empty;
    [ObservableProperty] private string _statusMessage = string.Empty;

    /// <summary>
    /// Owns the ActiveHandle subscription made in the constructor, so Dispose ends all updates.
    /// </summary>
    private readonly CompositeDisposable _disposables = [];

    public ProductActiveDeploymentViewModel(ProductDeploymentManager deploymentManager)
    {
        // Switch unsubscribes from the old handle's streams whenever ActiveHandle emits, so late
        // values from a replaced deployment never reach the view; ObserveOn keeps property-change
        // notifications on the UI thread.
        deploymentManager.ActiveHandle
            .Select(handle => ToHandleValuesObservable(handle))
            .Switch()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(OnHandleValuesChanged)
            .DisposeWith(_disposables);
    }

    public void Dispose()
    {
        _disposables.Dispose();
    }

    private static IObservable<HandleValues> ToHandleValuesObservable(ProductDeploymentHandle? handle)
    {
        // With no active handle, a single all-zero value with status Idle resets the view to
        // inactive.
        if (handle is null)
        {
            return Observable.Return(new HandleValues(string.Empty, ProductDownloadStatus.Idle, ProductInstallationStatus.Idle));
        }

        // CombineLatest emits nothing until all nine streams have produced a value, then re-emits
        // on any change with the latest of each.
        return Observable
            .CombineLatest(
                handle.Download.Status,
                handle.Download.TotalBytes,
                handle.Download.ReceivedBytes,
                handle.Download.BytesPerSecond,
                handle.Download.Percent,
                handle.Installation.Status,
                handle.Installation.TotalBytes,
                handle.Installation.InstalledBytes,
                handle.Installation.Percent,
                (dStatus, dTotalBytes, dReceivedBytes, dBytesPerSecond, dPercent, iStatus, iTotalBytes, iInstalledBytes, iPercent) =>
                {
                    // Installation progress takes precedence over download progress; the rate is
                    // passed as 0 because only downloads report one, which hides the speed and
                    // yields TimeSpan.MaxValue as the remaining time.
                    if (iStatus == ProductInstallationStatus.Installing)
                    {
                        return new HandleValues(handle.RemoteInfo.IconUrl, dStatus, iStatus, iTotalBytes, iInstalledBytes, 0, iPercent);
                    }

                    if (dStatus == ProductDownloadStatus.Downloading)
                    {
                        return new HandleValues(handle.RemoteInfo.IconUrl, dStatus, iStatus, dTotalBytes, dReceivedBytes, dBytesPerSecond, dPercent);
                    }

                    // When neither phase is moving bytes, the counters default to zero, yet
                    // statuses such as VerifyingChecksum or Finalizing still mark the view active.
                    return new HandleValues(handle.RemoteInfo.IconUrl, dStatus, iStatus);
                });
    }

    private void OnHandleValuesChanged(HandleValues values)
    {
        IconUrl = values.IconUrl;
        TotalBytes = values.TotalBytes;
        ProcessedBytes = values.ProcessedBytes;
        BytesPerSecond = values.BytesPerSecond;
        Percent = values.Percent;

        // Example: TotalBytes 1000, ProcessedBytes 400 and 200 bytes per second give 600 / 200 = 3
        // seconds; the positive-rate check also prevents dividing by zero.
        if (values is { BytesPerSecond: > 0, TotalBytes: > 0 })
        {
            var bytesRemaining = values.TotalBytes - values.ProcessedBytes;
            var secondsRemaining = bytesRemaining / values.BytesPerSecond;
            ApproximateTime = TimeSpan.FromSeconds(secondsRemaining);
        }
        else
        {
            // MaxValue stands for no estimate, as during installation or before the size is known.
            ApproximateTime = TimeSpan.MaxValue;
        }

        StatusMessage = GetStatusMessage(values.DownloadStatus, values.InstallationStatus);
        // Active covers every in-progress phase, including checksum verification and the preparing
        // and finalizing steps that report no byte counts.
        IsActive = values.DownloadStatus is ProductDownloadStatus.Downloading or ProductDownloadStatus.VerifyingChecksum
                || values.InstallationStatus is ProductInstallationStatus.Preparing or ProductInstallationStatus.Installing or ProductInstallationStatus.Finalizing;
        IsBytesVisible = values.DownloadStatus == ProductDownloadStatus.Downloading
            || values.InstallationStatus == ProductInstallationStatus.Installing;
        IsBytesPerSecondVisible = values.DownloadStatus == ProductDownloadStatus.Downloading;
    }

    private static string GetStatusMessage(ProductDownloadStatus downloadStatus, ProductInstallationStatus installationStatus)
    {
        var resourceKey = GetStatusKey(downloadStatus, installationStatus);

        // Resolves the key against the application's resources, so the text follows the loaded
        // resource dictionaries; with no application, a missing key or a non-string resource it
        // falls through.
        if (Application.Current is IResourceHost host &&
            host.TryFindResource(resourceKey, out var resource) &&
            resource is string message)
        {
            return message;
        }

        // The returned fallback is the key name itself, not a translated message.
        return "DeploymentStatusFallback";
    }

    private static string GetStatusKey(ProductDownloadStatus downloadStatus, ProductInstallationStatus installationStatus)
    {
        // Download status is checked first, so Downloading or VerifyingChecksum wins over any
        // installation status.
        return downloadStatus switch
        {
            ProductDownloadStatus.Downloading => "DeploymentStatusDownloading",
            ProductDownloadStatus.VerifyingChecksum => "DeploymentStatusVerifyingChecksum",
            _ => installationStatus switch
            {
                ProductInstallationStatus.Preparing => "DeploymentStatusInstallationPreparing",
                ProductInstallationStatus.Installing => "DeploymentStatusInstalling",
                ProductInstallationStatus.Finalizing => "DeploymentStatusInstallationFinalizing",
                _ => "DeploymentStatusFallback"
            },
        };
    }

    /// <summary>
    /// Snapshot of one combined emission; byte counts, rate and percent default to zero for the
    /// idle and no-progress cases.
    /// </summary>
    private sealed record HandleValues(
        string IconUrl,
        ProductDownloadStatus DownloadStatus,
        ProductInstallationStatus InstallationStatus,
        long TotalBytes = 0,
        long ProcessedBytes = 0,
        double BytesPerSecond = 0,
        int Percent = 0);
}
