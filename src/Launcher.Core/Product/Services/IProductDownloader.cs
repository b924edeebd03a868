/*
 * Package download contract: download with a handle and remote info to get a string, delete a
 * package, and pause or resume.
 */
using Launcher.Core.Product.Models;

namespace Launcher.Core.Product.Services;

public interface IProductDownloader
{
    Task<string> DownloadPackageAsync(
        ProductDownloadHandle handle,
        ProductRemoteInfo remoteInfo,
        CancellationToken cancellationToken = default);

    bool DeletePackage(
        ProductRemoteInfo remoteInfo);

    void Pause();

    void Resume();
}
