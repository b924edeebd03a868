/*
 * Stands in for a real downloader: it fetches nothing over the network and looks for a package
 * already placed under the configured downloads root. DownloadPackageAsync builds the expected
 * file name from the remote info. When that file is absent it reports NotFound through the handle.
 * Otherwise it passes the file to the package verifier and reports success with the path only
 * after verification passes. A package that fails verification is deleted from the downloads root
 * and null is returned.
 */
using Launcher.Core.Net;
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Services;
using Launcher.Infrastructure.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.IO;

namespace Launcher.Infrastructure.Product.Deployment;

public sealed partial class MockProductDownloader : IProductDownloader
{
    private readonly ProductStorageOptions _storageOptions;
    private readonly IProductPackageVerifier _verifier;
    private readonly ILogger<MockProductDownloader> _logger;

    public MockProductDownloader(IOptions<ProductStorageOptions> options, IProductPackageVerifier verifier, ILogger<MockProductDownloader> logger)
    {
        _storageOptions = options.Value;
        _verifier = verifier;
        _logger = logger;
    }

    public async Task<string?> DownloadPackageAsync(ProductDownloadHandle handle, ProductRemoteInfo remoteInfo, CancellationToken cancellationToken = default)
    {
        try
        {
            // Makes sure the downloads root exists on a first run; CreateDirectory does nothing
            // when the folder is already there.
            Directory.CreateDirectory(GetDownloadsRootPath());

            string packagePath = GetPackagePath(remoteInfo);

            if (!File.Exists(packagePath))
            {
                handle.Failed(new NetError(NetErrorCode.NotFound));
                return null;
            }

            bool isVerified = await _verifier.Verify(handle, packagePath, remoteInfo, cancellationToken);

            if (!isVerified)
            {
                // Removes the rejected file from the downloads root before returning null.
                DeletePackage(remoteInfo);
                return null;
            }

            handle.Succeeded(packagePath);
            return packagePath;
        }
        catch (Exception error)
        {
            // Any exception is logged and reported to the handle as UnknownException with its
            // message, and the method returns null. This includes a cancellation raised by the
            // verifier.
            _logger.LogCritical(error, "Unknown exception");
            handle.Failed(ProductDownloadStatus.UnknownException, error.Message);
        }

        return null;
    }

    /// <summary>
    /// Returns false when no package file exists for this code and version, and true once it has
    /// been deleted; a failing File.Delete throws to the caller.
    /// </summary>
    public bool DeletePackage(ProductRemoteInfo remoteInfo)
    {
        string packagePath = GetPackagePath(remoteInfo);

        if (!File.Exists(packagePath))
        {
            return false;
        }

        File.Delete(packagePath);
        return true;
    }

    public void Pause()
    {
    }

    public void Resume()
    {
    }

    private string GetDownloadsRootPath()
    {
        // Forward slashes in the configured path become the platform separator before %VAR%
        // expansion, so '%TEMP%/pkgs' resolves to the temp folder plus 'pkgs' on Windows as well.
        return Environment.ExpandEnvironmentVariables(_storageOptions.DownloadsRootPath.Replace('/', Path.DirectorySeparatorChar));
    }

    private string GetPackagePath(ProductRemoteInfo remoteInfo)
    {
        // For Code 'abc' and LatestVersion 1.2.0, the package is expected at '<downloads
        // root>/abc-1.2.0.zip'.
        return Path.Combine(GetDownloadsRootPath(), $"{remoteInfo.Code}-{remoteInfo.LatestVersion}.zip");
    }
}
