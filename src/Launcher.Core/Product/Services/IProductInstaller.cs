/*
 * Installer contract for installing, updating and uninstalling products, and for resolving an
 * installation under a root path by code and optional version. Completed actions are published on
 * observable streams. Installed and Updated carry the handle, and Uninstalled carries a string.
 */
using Launcher.Core.Product.Models;
using Semver;

namespace Launcher.Core.Product.Services;

public interface IProductInstaller
{
    IObservable<ProductInstallationHandle> Installed { get; }
    
    IObservable<ProductInstallationHandle> Updated { get; }
    
    IObservable<string> Uninstalled { get; }
    
    /// <summary>
    /// Emits resolve results, the same type returned by Resolve and ResolveAsync.
    /// </summary>
    IObservable<ProductInstallationResolveResult> Resolved { get; }

    Task<bool> InstallAsync(
        ProductInstallationHandle handle,
        string destinationPath,
        string packagePath,
        string productCode,
        CancellationToken cancellationToken = default);

    Task<bool> UpdateAsync(
        ProductInstallationHandle handle,
        ProductInstallationManifest manifest,
        string packagePath,
        CancellationToken cancellationToken = default);

    Task UninstallAsync(
        string productCode,
        ProductInstallationManifest manifest,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Resolve has both a synchronous form and an async form, and in each the version defaults to
    /// null when omitted.
    /// </summary>
    ProductInstallationResolveResult Resolve(
        string rootPath,
        string productCode,
        SemVersion? version = null);

    Task<ProductInstallationResolveResult> ResolveAsync(
        string rootPath,
        string productCode,
        SemVersion? version = null,
        CancellationToken cancellationToken = default);
}
