/*
 * Checks a downloaded package file against the SHA-256 checksum in the remote product info, and
 * reports progress and failure through the download handle. Verify marks the handle as verifying,
 * hashes the file stream and compares the hex digest with the expected value. A mismatch, a
 * cancellation or any other exception updates the handle and returns false instead of throwing.
 */
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Services;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;

namespace Launcher.Infrastructure.Product.Deployment
{
    public class ProductPackageVerifier
        : IProductPackageVerifier
    {
        private readonly ILogger<ProductPackageVerifier> _logger;

        public ProductPackageVerifier(ILogger<ProductPackageVerifier> logger)
        {
            _logger = logger;
        }

        public async Task<bool> Verify(
            ProductDownloadHandle handle,
            string packagePath,
            ProductRemoteInfo remoteInfo,
            CancellationToken cancellationToken = default)
        {
            try
            {
                handle.Status.Value = ProductDownloadStatus.VerifyingChecksum;
                // A null, empty or whitespace-only checksum returns true without opening the file,
                // so the status stays at VerifyingChecksum.
                if (string.IsNullOrWhiteSpace(remoteInfo.Checksum))
                {
                    //checksum(SHA256) == null인 제품은 검증하지 않음
                    return true;
                }
                using var sha256 = SHA256.Create();
                await using var fileStream = File.OpenRead(packagePath);
                var hash = await sha256.ComputeHashAsync(fileStream, cancellationToken);
                // ToHexString gives uppercase hex, so the case-insensitive comparison below also
                // accepts a lowercase expected checksum.
                var computed = Convert.ToHexString(hash);

                var result = string.Equals(
                    computed,
                    remoteInfo.Checksum,
                    StringComparison.OrdinalIgnoreCase);

                if (!result)
                {
                    _logger.LogError(
                        "Wrong checksum: code={Code}, expected={Expected}, actual={Actual}",
                        remoteInfo.Code,
                        remoteInfo.Checksum,
                        computed);
                    handle.Failed(ProductDownloadStatus.WrongChecksum);
                }

                return result;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is caught before the general handler so that it is reported as
                // cancelled, not as a failure.
                handle.Cancelled();
                return false;
            }
            catch (Exception e)
            {
                _logger.LogCritical(e, "Unknown exception");
                handle.Failed(ProductDownloadStatus.UnknownException, e.Message);
                return false;
            }
        }
    }
}
