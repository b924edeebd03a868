using Launcher.Core.License;
using Launcher.Core.Net;
using Launcher.Core.Product.Models;

namespace Launcher.App.Utils;

/// <summary>
/// The message an error dialog shows for a failed deployment, activation, launch, licence check or
/// fetch; null for a result that is no error.
/// </summary>
public static class ErrorMessageMapper
{
    public static string? GetErrorMessage(ProductDeploymentHandle handle)
    {
        var download = handle.Download;
        if (download.Status.Value == ProductDownloadStatus.NetError)
        {
            return GetMessage(download.NetError, ResourceUtils.KeyToString("ErrorDownloadNetPrefix"));
        }

        if (download.Status.Value.IsError())
        {
            return Format("ErrorDownload", download.Status.Value, download.Message);
        }

        var installation = handle.Installation;
        if (!installation.Status.Value.IsError())
        {
            return null;
        }

        var detail = installation.Status.Value switch
        {
            ProductInstallationStatus.PathInvalid => GetErrorMessage(installation.PathValidationResult),
            ProductInstallationStatus.Unresolved => GetErrorMessage(installation.ResolveResult),
            _ => installation.Message
        };
        return Format("ErrorInstallation", installation.Status.Value, detail);
    }

    public static string GetMessage(NetError error, string prefix) =>
        $"{prefix}: {ResourceUtils.KeyToString($"ErrorNet{error.Code}")}";

    public static string? GetErrorMessage(LicenseActivationResult result) => result.Status switch
    {
        _ when !result.Status.IsError() => null,
        LicenseActivationStatus.NetError when result.NetError is not null =>
            GetMessage(result.NetError, ResourceUtils.KeyToString("ErrorActivationNetPrefix")),
        LicenseActivationStatus.Invalid when result.Validation is not null =>
            Format("ErrorActivation", result.Status, GetErrorMessage(result.Validation)),
        _ => Format("ErrorActivation", LicenseActivationStatus.UnknownException, result.Message)
    };

    public static string? GetErrorMessage(ProductLaunchResult result) => result.Status switch
    {
        _ when !result.Status.IsError() => null,
        ProductLaunchStatus.InvalidLicense when result.LicenseValidationResult is not null => GetErrorMessage(result.LicenseValidationResult),
        _ => Format("ErrorLaunch", result.Status, result.Message)
    };

    public static string? GetErrorMessage(LicenseValidationResult result) =>
        result.Status.IsError() ? Format("ErrorLicense", result.Status, result.Message) : null;

    public static string? GetErrorMessage(ProductDestPathValidationResult? result) =>
        result is null || result.Status == ProductDestPathValidationStatus.Valid ? null : Format("ErrorPath", result.Status, null);

    public static string? GetErrorMessage(ProductInstallationResolveResult? result) =>
        result is null || result.Status == ProductInstallationResolveStatus.Succeeded ? null : Format("ErrorResolve", result.Status, null);

    private static string Format<TStatus>(string prefix, TStatus status, string? detail) where TStatus : struct, Enum
    {
        var key = $"{prefix}{status}";
        var text = ResourceUtils.KeyToString(key);
        if (text == key)
        {
            text = ResourceUtils.KeyToString($"{prefix}UnknownException");
        }

        return text.Contains("{0}") ? string.Format(text, detail ?? status.ToString()) : text;
    }
}
