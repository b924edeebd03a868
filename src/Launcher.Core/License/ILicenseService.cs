/*
 * License contract for three operations: activating a key for a product, validating the local
 * license, and resolving a license path. Activation and validation outcomes are also pushed
 * through observable streams. The status enums list each possible result kind.
 */
using Launcher.Core.Product.Models;

namespace Launcher.Core.License;

public interface ILicenseService
{
    IObservable<LicenseActivationResult> ActivationFinished { get; }

    IObservable<LicenseValidationResult> ValidationFinished { get; }
    
    Task<LicenseActivationResult> ActivateAsync(
        string licenseKey,
        string productCode,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Validation takes both product code and name, and its failure statuses cover file, signature,
    /// product, device, expiry, connectivity and clock checks.
    /// </summary>
    Task<LicenseValidationResult> ValidateLocalAsync(
        string productCode,
        string productName,
        CancellationToken cancellationToken = default);

    Task<string> ResolvePathAsync(
        string productCode,
        string productName,
        CancellationToken cancellationToken = default);
}

public enum LicenseActivationStatus
{
    Succeeded,
    Cancelled,
    Invalid,
    NetError,
    UnknownException
}

public enum LicenseValidationStatus
{
    Valid,
    Cancelled,
    FileNotFound,
    InvalidSignature,
    WrongProduct,
    WrongDevice,
    Expired,
    NoInternet,
    TimeManipulation,
    InvalidData,
    UnknownException
}
