/*
 * Turns failure events from product deployment, remote info fetching, license activation and
 * product launch into error dialogs. StartAsync subscribes to four observable streams, filters
 * each down to failing results, moves delivery onto the main-thread scheduler and hands each item
 * to its handler. Every handler maps the item to display text through ErrorMessageMapper. When
 * that text is blank, the handler logs a warning and stops; otherwise it sends an
 * OpenErrorDialogMessage through the default WeakReferenceMessenger. The subscriptions are held in
 * one CompositeDisposable and stay active until Dispose, since StopAsync releases nothing.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Launcher.App.Dialog.Messages;
using Launcher.App.Utils;
using Launcher.Core.License;
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Services;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Reactive.Bindings.Extensions;
using ReactiveUI;

namespace Launcher.App.Monitor;

public sealed class ErrorMonitor(
    ProductDeploymentManager productDeploymentManager,
    ProductModelManager productModelManager,
    ILicenseService licenseService,
    ProductLaunchService productLaunchService,
    ILogger<ErrorMonitor> logger)
    : IDisposable, IHostedService {

    /// <summary>
    /// Owns every subscription made in StartAsync. DisposeWith and AddTo both add to this set, so
    /// one Dispose call ends all four.
    /// </summary>
    private readonly CompositeDisposable _disposables = [];

    public void Dispose() {
        _disposables.Dispose();
    }

    public System.Threading.Tasks.Task StartAsync(System.Threading.CancellationToken cancellationToken) {
        // A deployment counts as failed when either its download status or its installation status
        // reports an error, so a failure in either phase opens a dialog.
        productDeploymentManager.DeploymentFinished
            .Where(d => d.Download.Status.Value.IsError()
                  || d.Installation.Status.Value.IsError())
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(OnDeploymentError)
            .DisposeWith(_disposables);

        // This stream is not filtered: every item it emits is handled as a failure.
        productModelManager.RemoteInfoFetchNetFailed
                           .ObserveOn(RxSchedulers.MainThreadScheduler)
                           .Subscribe(OnRemoteInfoFetchNetFailed)
                           .AddTo(_disposables);

        licenseService.ActivationFinished
            .Where(r => r.Status.IsError())
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(OnLicenseActivationError)
            .DisposeWith(_disposables);

        // AlreadyRunning passes the filter alongside the error statuses, so launching a product
        // that is already running also opens a dialog.
        productLaunchService.LaunchFinished
            .Where(r => r.Status == ProductLaunchStatus.AlreadyRunning || r.Status.IsError())
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(OnLaunchError)
            .DisposeWith(_disposables);
        
        return System.Threading.Tasks.Task.CompletedTask;
    }

    /// <summary>
    /// Stopping the host leaves the subscriptions active; only Dispose releases them.
    /// </summary>
    public System.Threading.Tasks.Task StopAsync(System.Threading.CancellationToken cancellationToken) {
        return System.Threading.Tasks.Task.CompletedTask;
    }

    private void OnDeploymentError(ProductDeploymentHandle handle) {
        var message = ErrorMessageMapper.GetErrorMessage(handle);

        // A null, empty or whitespace message opens no dialog. The event is only logged, with both
        // phase statuses recorded for diagnosis.
        if (string.IsNullOrWhiteSpace(message)) {
            logger.LogWarning(
                "Message is null or empty on deployment error: downloadStatus={DownloadStatus}, installationStatus={InstallationStatus}",
                handle.Download.Status,
                handle.Installation.Status
            );
            return;
        }

        WeakReferenceMessenger.Default.Send(new OpenErrorDialogMessage(message));
    }

    private void OnRemoteInfoFetchNetFailed(Core.Net.NetError error) {
        var message = ErrorMessageMapper.GetMessage(error,
            ResourceUtils.KeyToString("ErrorRemoteInfoFetchNetPrefix"));


        if (string.IsNullOrWhiteSpace(message)) {
            logger.LogWarning(
                "Message is null or white-space on remote info fetch net failed: {Code}",
                error.Code
            );
            return;
        }

        WeakReferenceMessenger.Default.Send(new OpenErrorDialogMessage(message));
    }

    private void OnLicenseActivationError(LicenseActivationResult result) {
        var message = ErrorMessageMapper.GetErrorMessage(result);

        if (string.IsNullOrWhiteSpace(message)) {
            logger.LogWarning(
                "Message is null or empty on license activation error: {Status}",
                result.Status
            );
            return;
        }

        WeakReferenceMessenger.Default.Send(new OpenErrorDialogMessage(message));
    }

    private void OnLaunchError(ProductLaunchResult result) {
        var message = ErrorMessageMapper.GetErrorMessage(result);

        if (string.IsNullOrWhiteSpace(message)) {
            logger.LogWarning(
                "Message is null or empty on launch error: {Status}",
                result.Status
            );
            return;
        }

        WeakReferenceMessenger.Default.Send(new OpenErrorDialogMessage(message));
    }
}
