/*
 * Async package check against remote product info, given a download handle and the package path.
 */
using Launcher.Core.Product.Models;

namespace Launcher.Core.Product.Services;

public interface IProductPackageVerifier
{
    Task<bool> Verify(
        ProductDownloadHandle handle,
        string packagePath,
        ProductRemoteInfo remoteInfo,
        CancellationToken cancellationToken = default);
}
