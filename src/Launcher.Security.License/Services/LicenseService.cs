/*
 * Runs license activation and local validation for a product and publishes each outcome on Rx
 * subjects. Activation gets the device id, asks the license API for a license, validates the
 * returned XML against that same device id, and saves it only if it is valid. Local validation
 * resolves the stored file path and validates that file. Both methods turn exceptions into result
 * objects instead of rethrowing them, so failures come back as statuses and observers see the same
 * result the caller gets.
 */
using System.Reactive.Subjects;
using Launcher.Core.Device;
using Launcher.Core.License;
using Launcher.Core.Net;
using Launcher.Shared.Contracts;
using Microsoft.Extensions.Logging;

namespace Launcher.Security.License.Services;

public sealed class LicenseService : ILicenseService
{
    private readonly ILicenseApi _licenseApi;
    private readonly IDeviceIdProvider _deviceIdProvider;
    private readonly ILicenseFileStore _licenseFileStore;
    private readonly ILicenseValidator _licenseValidator;
    
    private readonly ILogger<LicenseService> _logger;

    /// <summary>
    /// Observers subscribe through ActivationFinished and ValidationFinished, and each method
    /// pushes its result here once it has built it.
    /// </summary>
    private readonly Subject<LicenseActivationResult> _activationFinished = new();
    private readonly Subject<LicenseValidationResult> _validationFinished = new();

    public LicenseService(
        ILicenseApi licenseApi,
        IDeviceIdProvider deviceIdProvider,
        ILicenseFileStore licenseFileStore,
        ILicenseValidator licenseValidator,
        ILogger<LicenseService> logger)
    {
        _licenseApi = licenseApi;
        _deviceIdProvider = deviceIdProvider;
        _licenseFileStore = licenseFileStore;
        _licenseValidator = licenseValidator;
        _logger = logger;
    }

    public IObservable<LicenseActivationResult> ActivationFinished => _activationFinished;
    public IObservable<LicenseValidationResult> ValidationFinished => _validationFinished;

    public void Dispose()
    {
        _validationFinished.Dispose();
    }

    public async Task<LicenseActivationResult> ActivateAsync(
        string licenseKey, 
        string productCode,
        CancellationToken cancellationToken = default)
    {
        // Declared outside the try so the finally block can log and publish whatever result the
        // try or the catch returned.
        LicenseActivationResult? activationResult = null;
        // Kept outside the try so that a failure after validation, such as a save error, still
        // reports the validation result.
        LicenseValidationResult? validationResult = null;

        try
        {
            _logger.LogInformation("Started activation: {ProductCode}", productCode);
        
            var deviceId = _deviceIdProvider.Get();
        
            var result = await _licenseApi.ActivateAsync(
                new ActivateLicenseRequest(licenseKey, deviceId, productCode), 
                cancellationToken);

            // The device id sent to the server is the same one the license must match, so a
            // license issued for another device fails here.
            validationResult = _licenseValidator.ValidateXml(productCode, result.LicenseXml, deviceId);

            // An invalid license is neither saved nor thrown; the validator's message becomes the
            // activation message.
            if (validationResult.IsValid is false)
                return activationResult = new LicenseActivationResult(
                    productCode,
                    LicenseActivationStatus.Invalid,
                    validationResult,
                    null,
                    validationResult.Message);
        
            await _licenseFileStore.SaveAsync(productCode, result.LicenseXml, cancellationToken);

            return activationResult = new LicenseActivationResult(
                productCode,
                LicenseActivationStatus.Succeeded,
                validationResult,
                null,
                null);
        }
        catch (Exception e)
        {
            // Assigning inside the return gives the finally block the result to publish.
            return activationResult = HandleActivationException(productCode, validationResult, e);
        }
        finally
        {
            _logger.LogInformation(
                "Activation finished: productCode={ProductCode}, status={Status}", 
                productCode, activationResult?.Status);

            // Null only when building the result itself threw, and in that case nothing is
            // published.
            if (activationResult is not null)
            {
                _activationFinished.OnNext(activationResult);
            }
        }
    }

    public async Task<LicenseValidationResult> ValidateLocalAsync(
        string productCode,
        string productName, 
        CancellationToken cancellationToken = default)
    {
        // Assigned on every path, so one result is published whether validation succeeded, was
        // cancelled or failed.
        LicenseValidationResult result;

        try
        {
            var deviceId = _deviceIdProvider.Get();
            var licensePath = await _licenseFileStore.ResolvePathAsync(productCode, productName, cancellationToken);
            
            result = _licenseValidator.ValidateFile(productCode, licensePath, deviceId);
        }
        catch (OperationCanceledException)
        {
            // Cancellation, for example during path resolution, yields Cancelled with
            // DateTime.MinValue as the expiration, because no license was read.
            result = new LicenseValidationResult(
                productCode, 
                DateTime.MinValue, 
                LicenseValidationStatus.Cancelled);
        }
        catch (Exception e)
        {
            _logger.LogCritical(e, "Unknown exception on local validation: {ProductCode}", productCode);
            
            result = new LicenseValidationResult(
                productCode, 
                DateTime.MinValue, 
                LicenseValidationStatus.UnknownException, 
                e.Message);
        }
        
        _validationFinished.OnNext(result);

        return result;
    }
    
    public async Task<string> ResolvePathAsync(
        string productCode,
        string productName, 
        CancellationToken cancellationToken = default)
    {
        // Passes straight through to the file store without validating or publishing anything.
        return await _licenseFileStore.ResolvePathAsync(productCode, productName, cancellationToken);
    }

    private LicenseActivationResult HandleActivationException(
        string productCode,
        LicenseValidationResult? validationResult, 
        Exception e)
    {
        // The network handler is checked first, so any exception it accepts is reported as
        // NetError before the cancellation case is considered.
        if (NetErrorHandler.TryHandle(e, _logger, out var error))
        {
            return new LicenseActivationResult(
                productCode,
                LicenseActivationStatus.NetError,
                validationResult,
                error);
        }

        switch (e)
        {
            // Cancellation is logged only at debug level and carries no message.
            case OperationCanceledException:
            {
                _logger.LogDebug(e, "Activation cancelled");

                return new LicenseActivationResult(
                    productCode, 
                    LicenseActivationStatus.Cancelled,
                    validationResult);
            }
            default:
            {
                _logger.LogError(e, "Unknown exception on activation: {ProductCode}", productCode);

                return new LicenseActivationResult(
                    productCode,
                    LicenseActivationStatus.UnknownException,
                    validationResult, 
                    null, 
                    e.Message);
            }
        }
    }
}
