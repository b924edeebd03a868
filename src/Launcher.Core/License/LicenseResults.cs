using Launcher.Core.Net;

namespace Launcher.Core.License;

public sealed record LicenseValidationResult(
    string ProductCode,
    DateTime ExpirationDate,
    LicenseValidationStatus Status,
    string? Message = null)
{
    public bool IsValid => Status == LicenseValidationStatus.Valid;
}

public sealed record LicenseActivationResult(
    string ProductCode,
    LicenseActivationStatus Status,
    LicenseValidationResult? Validation = null,
    NetError? NetError = null,
    string? Message = null);

public static class LicenseStatusExtensions
{
    public static bool IsError(this LicenseActivationStatus value) =>
        value is not (LicenseActivationStatus.Succeeded or LicenseActivationStatus.Cancelled);

    public static bool IsError(this LicenseValidationStatus value) =>
        value is not (LicenseValidationStatus.Valid or LicenseValidationStatus.Cancelled);
}
