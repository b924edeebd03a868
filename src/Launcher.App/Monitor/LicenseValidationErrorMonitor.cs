/*
 * Shows an error dialog for license validation failures, at most once for each distinct message
 * text. StartAsync subscribes to validation results, drops non-error statuses and FileNotFound,
 * and delivers the rest on the main-thread scheduler. The handler maps each result to text, skips
 * blank or already-shown text, and sends an OpenErrorDialogMessage for the rest.
 */
using System;
using System.Collections.Generic;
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
using ReactiveUI;

namespace Launcher.App.Monitor;

public sealed class LicenseValidationErrorMonitor(
    ILicenseService licenseService,
    ILogger<LicenseValidationErrorMonitor> logger)
    : IDisposable, IHostedService {
    /// <summary>
    /// Holds the message texts already shown. The list is never cleared, so a repeated failure with
    /// the same text never reopens a dialog while this instance lives.
    /// </summary>
    private readonly List<string> _messages = [];
    private readonly CompositeDisposable _disposables = [];

    public void Dispose() {
        _disposables.Dispose();
    }

    public System.Threading.Tasks.Task StartAsync(System.Threading.CancellationToken cancellationToken) {
        licenseService.ValidationFinished
            .Where(r => r.Status.IsError() && r.Status != LicenseValidationStatus.FileNotFound)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(OnLicenseValidationError)
            .DisposeWith(_disposables);

        return System.Threading.Tasks.Task.CompletedTask;
    }

    public System.Threading.Tasks.Task StopAsync(System.Threading.CancellationToken cancellationToken) {
        return System.Threading.Tasks.Task.CompletedTask;
    }

    private void OnLicenseValidationError(LicenseValidationResult result) {
        var message = ErrorMessageMapper.GetErrorMessage(result);

        if (string.IsNullOrWhiteSpace(message)) {
            logger.LogWarning(
                "Message is null or empty on license validation error: {Status}",
                result.Status);

            return;
        }

        // List.Contains compares with exact string equality. A message is recorded only after it
        // passes the blank check, so results that were only logged never block a later dialog.
        if (_messages.Contains(message)) {
            return;
        }

        _messages.Add(message);
        WeakReferenceMessenger.Default.Send(new OpenErrorDialogMessage(message));
    }
}
