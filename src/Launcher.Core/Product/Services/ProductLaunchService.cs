/*
 * Validates and starts an installed product, exposing a busy flag and a stream of launch results.
 * Launch runs a chain of checks: find the installed info by code, validate the local license,
 * fetch remote info while tolerating failures, decide the update mode, and resolve the license
 * path. It then starts the handshake and the process. Each exit assigns result before returning,
 * so the finally block can publish it. A counter shared across concurrent calls keeps IsLaunching
 * true until the last overlapping launch ends.
 */
using System.Reactive.Subjects;
using Launcher.Core.License;
using Launcher.Core.Net;
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Repositories;
using Microsoft.Extensions.Logging;
using Reactive.Bindings;

namespace Launcher.Core.Product.Services;

public class ProductLaunchService
{
    private readonly IProductInstalledInfoRepository _installedInfoRepository;
    private readonly ILicenseService _licenseService;
    private readonly IProductRemoteInfoRepository _remoteInfoRepository;
    private readonly IProductLaunchProcessor _launchProcessor;
    private readonly IProductHandshakeServer _handshakeServer;
    private readonly ILogger _logger;
    /// <summary>
    /// Number of Launch calls in progress, changed only under _counterLock together with
    /// _isLaunching so the flag always matches the count.
    /// </summary>
    private int _counter;
    private readonly object _counterLock = new();

    /// <summary>
    /// Emits every result Launch returns, including failures and cancellations, from the finally
    /// block.
    /// </summary>
    private readonly Subject<ProductLaunchResult> _launchFinished = new();
    private readonly ReactivePropertySlim<bool> _isLaunching = new(false);

    public ProductLaunchService(
        IProductInstalledInfoRepository installedInfoRepository,
        ILicenseService licenseService,
        IProductRemoteInfoRepository remoteInfoRepository,
        IProductLaunchProcessor launchProcessor,
        IProductHandshakeServer handshakeServer,
        ILogger<ProductLaunchService> logger
    )
    {
        _installedInfoRepository = installedInfoRepository;
        _licenseService = licenseService;
        _remoteInfoRepository = remoteInfoRepository;
        _launchProcessor = launchProcessor;
        _handshakeServer = handshakeServer;
        _logger = logger;
    }

    public IObservable<ProductLaunchResult> LaunchFinished => _launchFinished;

    public IReadOnlyReactiveProperty<bool> IsLaunching => _isLaunching;

    public async Task<ProductLaunchResult> Launch(
        string productCode,
        CancellationToken cancellationToken = default
    )
    {
        // The increment and the flag set happen under one lock, so a finishing call cannot clear
        // the flag between them. For example, two overlapping calls take the counter from 0 to 1
        // to 2, and the flag stays true until the count falls back to 0.
        lock (_counterLock)
        {
            Interlocked.Increment(ref _counter);
            _isLaunching.Value = true;
        }

        // Declared outside the try so the finally block can publish whichever result a branch
        // assigned.
        ProductLaunchResult? result = null;
        try
        {
            _logger.LogInformation("Started launching: {ProductCode}", productCode);
            var allInstalledInfo = await _installedInfoRepository.CollectAllAsync(cancellationToken);
            // If codes repeat, the first match wins; no match yields InfoNotFound.
            var installedInfo = allInstalledInfo.FirstOrDefault(i => i.Code == productCode);
            if (installedInfo is null)
            {
                result = ProductLaunchResult.Failed(ProductLaunchStatus.InfoNotFound);
                return result;
            }

            var licenseValidationResult = await _licenseService.ValidateLocalAsync(
                productCode,
                installedInfo.Name,
                cancellationToken
            );
            if (!licenseValidationResult.IsValid)
            {
                result = ProductLaunchResult.InvalidLicense(licenseValidationResult);
                return result;
            }

            ProductRemoteInfo? remoteInfo = null;
            // Any exception from the fetch, cancellation included, is logged and swallowed,
            // leaving remoteInfo null so DefineMode decides without remote data.
            try
            {
                remoteInfo = await _remoteInfoRepository.FetchByCodeAsync(productCode, cancellationToken);
            }
            catch (Exception ex)
            {
                if (!NetErrorHandler.TryHandle(ex, _logger, out _))
                {
                    _logger.LogError(ex, "Unknown exception on fetching remote info");
                }
            }

            var updateMode = installedInfo.DefineMode(remoteInfo);
            // Only Force stops the launch; any other mode continues.
            if (updateMode == ProductUpdateMode.Force)
            {
                result = ProductLaunchResult.Failed(ProductLaunchStatus.UpdateForced);
                return result;
            }

            var licensePath = await _licenseService.ResolvePathAsync(
                productCode,
                installedInfo.Name,
                cancellationToken
            );
            if (licensePath is null)
            {
                result = ProductLaunchResult.Failed(ProductLaunchStatus.LicensePathUnresolved);
                return result;
            }

            // The delay honours the token, so cancelling here throws OperationCanceledException
            // and ends as a Cancelled result.
            await Task.Delay(TimeSpan.FromSeconds(2), cancellationToken);
            _handshakeServer.PerformAsync(productCode, licensePath, cancellationToken);
            // The processor's result is returned unchanged.
            result = _launchProcessor.Launch(installedInfo.Manifest.ExePath, licensePath);
            return result;
        }
        catch (OperationCanceledException)
        {
            // Cancellation from any awaited step except the remote fetch becomes a Cancelled
            // result instead of propagating.
            result = ProductLaunchResult.Cancelled();
            return result;
        }
        catch (Exception ex)
        {
            // Any other exception is logged and turned into UnknownError carrying its message, so
            // Launch returns rather than throws.
            _logger.LogCritical(ex, "Unknown error");
            result = ProductLaunchResult.Failed(ProductLaunchStatus.UnknownError, ex.Message);
            return result;
        }
        finally
        {
            lock (_counterLock)
            {
                // Only the call that brings the count to zero clears the flag.
                if (Interlocked.Decrement(ref _counter) == 0)
                {
                    _isLaunching.Value = false;
                }
            }

            // The result is published after the flag update, so subscribers already see
            // IsLaunching false when the last launch finishes.
            if (result is not null)
            {
                _launchFinished.OnNext(result);
            }
        }
    }
}
