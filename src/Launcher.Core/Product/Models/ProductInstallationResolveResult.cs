/*
 * Carries the outcome of resolving an existing installation. The factories attach a manifest only
 * to success and a message only to failure.
 */
namespace Launcher.Core.Product.Models;

public record ProductInstallationResolveResult(
    ProductInstallationResolveStatus Status,
    ProductInstallationManifest? Manifest = null,
    string? Message = null)
{
    /// <summary>
    /// The manifest is forced to null, so a result built here never carries one, whatever status is
    /// passed.
    /// </summary>
    public static ProductInstallationResolveResult Failed(
        ProductInstallationResolveStatus status,
        string? message = null) =>
        new(status, null, message);

    public static ProductInstallationResolveResult Succeeded(ProductInstallationManifest manifest) =>
        new(ProductInstallationResolveStatus.Succeeded, manifest);
}
