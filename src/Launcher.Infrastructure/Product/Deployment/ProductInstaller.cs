/*
 * Installs, updates, removes and resolves product builds packed as archives, and publishes each
 * success through Rx subjects exposed as observables. Install and update both go through
 * ExtractAsync, which unpacks into a sibling ".tmp" directory after a free-space check and then
 * swaps the result into place, driving the handle's status and progress values along the way.
 * InstallAsync then has ProductInstallationResolver verify the unpacked build and register its
 * manifest, deleting the files if that fails, while UpdateAsync reuses the manifest it is given.
 * Uninstalling unregisters the manifest before deleting files and restores it if deletion throws.
 */
using System.IO;
using System.Reactive.Subjects;
using Launcher.Core;
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Services;
using Microsoft.Extensions.Logging;
using SharpCompress.Archives;
using SharpCompress.Common;
using Semver;

// ReSharper disable IdentifierTypo

#pragma warning disable CA1416

namespace Launcher.Infrastructure.Product.Deployment {
    /// <summary>
    ///     Установщик (разархиватор) продукта.
    /// </summary>
    public sealed class ProductInstaller(
        ProductInstallationManifestStore manifestStore,
        IProductDestPathValidator destPathValidator,
        ProductInstallationResolver resolver,
        ILogger<ProductInstaller> logger
    ): IProductInstaller {
        /// <summary>
        /// These subjects are pushed to only after a successful install, update, uninstall or
        /// resolve; failures are not published here.
        /// </summary>
        private readonly Subject<ProductInstallationHandle> _installed = new();
        private readonly ProductInstallationManifestStore _manifestStore = manifestStore;
        private readonly IProductDestPathValidator _destPathValidator = destPathValidator;
        private readonly ProductInstallationResolver _resolver = resolver;
        private readonly ILogger<ProductInstaller> _logger = logger;
        private readonly Subject<ProductInstallationHandle> _updated = new();
        private readonly Subject<string> _uninstalled = new();
        private readonly Subject<ProductInstallationResolveResult> _resolved = new();

        /// <summary>
        ///     Наблюдатель событий установки продуктов.
        /// </summary>
        public IObservable<ProductInstallationHandle> Installed => _installed;

        /// <summary>
        ///     Наблюдатель событий обновлений продуктов.
        /// </summary>
        public IObservable<ProductInstallationHandle> Updated => _updated;


        public IObservable<string> Uninstalled => _uninstalled;

        public IObservable<ProductInstallationResolveResult> Resolved => _resolved;


        public async Task<bool> InstallAsync(ProductInstallationHandle handle, string destinationPath, string packagePath,
            string productCode, CancellationToken cancellationToken = default) {
            var validateResult = _destPathValidator.Validate(destinationPath);
            if (!handle.CheckPathValidationResult(validateResult)) {
                return false;
            }

            if (!await ExtractAsync(handle, destinationPath, packagePath, cancellationToken)) {
                return false;
            }

            handle.Status.Value = ProductInstallationStatus.Finalizing;
            // A null version makes the resolver accept whatever version the package contains. On
            // success the resolver has already added the installation manifest to the store.
            var resolveResult = await _resolver.ResolveAsync(destinationPath, productCode, null, cancellationToken);
            if (!handle.CheckResolveResult(resolveResult)) {
                // The extracted files are removed so that a build which failed validation is not
                // left in the destination.
                DeleteDirectoryRecursiveIfExists(destinationPath);
                return false;
            }

            // A succeeded result is expected to carry its manifest, and this throws rather than
            // completing the handle with null.
            ArgumentNullException.ThrowIfNull(resolveResult.Manifest);
            handle.Succeeded(resolveResult.Manifest);
            _installed.OnNext(handle);
            return true;
        }

        
        /// <summary>
        /// Unlike InstallAsync, this does no destination validation and no resolve, and the given
        /// manifest is reported as-is. Because ExtractAsync replaces the whole root directory,
        /// files that are not in the new package are gone afterwards.
        /// </summary>
        public async Task<bool> UpdateAsync(ProductInstallationHandle handle, ProductInstallationManifest manifest,
            string packagePath, CancellationToken cancellationToken = default) {
            if (!await ExtractAsync(handle, manifest.RootPath, packagePath, cancellationToken)) {
                return false;
            }

            handle.Succeeded(manifest);
            _updated.OnNext(handle);
            return true;
        }

        public async Task UninstallAsync(string productCode, ProductInstallationManifest manifest, CancellationToken cancellationToken = default) {
            // When the store reports that nothing was removed, the method returns without touching
            // the disk or raising Uninstalled.
            var removed = await _manifestStore.RemoveAsync(manifest, cancellationToken);
            if (!removed) {
                return;
            }

            try {
                if (Directory.Exists(manifest.RootPath)) {
                    Directory.Delete(manifest.RootPath, true);
                }
            } catch {
                // If deletion throws, the manifest goes back into the store and the exception is
                // rethrown, so the product stays registered even though some of its files may
                // already be deleted.
                await _manifestStore.AddAsync(manifest, cancellationToken);
                throw;
            }

            _uninstalled.OnNext(productCode);
        }

        /// <summary>
        /// Only successful resolves are published to Resolved; failed results are just returned to
        /// the caller.
        /// </summary>
        public ProductInstallationResolveResult Resolve(string rootPath, string productCode, SemVersion? version = null) {
            var result = _resolver.Resolve(rootPath, productCode, version);
            if (result.Status == ProductInstallationResolveStatus.Succeeded) {
                _resolved.OnNext(result);
            }

            return result;
        }

        public async Task<ProductInstallationResolveResult> ResolveAsync(string rootPath, string productCode, SemVersion? version = null, CancellationToken cancellationToken = default) {
            var result = await _resolver.ResolveAsync(rootPath, productCode, version, cancellationToken);
            if (result.Status == ProductInstallationResolveStatus.Succeeded) {
                _resolved.OnNext(result);
            }

            return result;
        }


        /// <summary>
        /// Unpacks into a temporary directory beside the destination, so C:\Games\App or
        /// C:\Games\App\ gives C:\Games\App.tmp\ and the later move stays on the same volume. On
        /// any failure it records the reason on the handle and returns false, and the temporary
        /// directory is removed on every exit.
        /// </summary>
        private async Task<bool> ExtractAsync(ProductInstallationHandle handle, string destinationPath, string packagePath,
            CancellationToken cancellationToken = default) {
            // ReSharper disable once InlineTemporaryVariable
            var tmpPath = $"{destinationPath.TrimEnd(Path.DirectorySeparatorChar)}.tmp{Path.DirectorySeparatorChar}";
            try {
                handle.Status.Value = ProductInstallationStatus.Preparing;
                await using var stream = File.OpenRead(packagePath);
                await using var archive = await ArchiveFactory.OpenAsyncArchive(stream, null, cancellationToken);
                var size = await archive.TotalUncompressedSizeAsync();

                handle.TotalBytes.Value = size;
                // A cancellation requested while the archive was being opened and measured takes
                // effect here, before any disk check or write.
                cancellationToken.ThrowIfCancellationRequested();

                // The free space must cover the whole uncompressed size even on update, because
                // the old destination is deleted only after extraction into the temporary
                // directory has finished.
                if (!HasEnoughDiskSpace(handle, destinationPath, size)) {
                    return false;
                }

                handle.Status.Value = ProductInstallationStatus.Installing;
                // ExtractFullPath keeps the archive's folder layout, and Overwrite lets an entry
                // replace a file that is already there.
                var options = new ExtractionOptions {
                    ExtractFullPath = true,
                    Overwrite = true
                };
                Directory.CreateDirectory(tmpPath);

                // Progress<T> may raise this callback on the context captured when it was created.
                // Percent is rounded to one decimal and then truncated by the int cast, so 42.67
                // becomes 42.7 and then 42, and a missing percentage reports 0.
                var progress = new Progress<ProgressReport>(progressReport => {
                    handle.InstalledBytes.Value = progressReport.BytesTransferred;
                    handle.Percent.Value = (int)Math.Round(value: progressReport.PercentComplete.GetValueOrDefault(), digits: 1);
                });
                await archive.WriteToDirectoryAsync(tmpPath, options, progress, cancellationToken);

                // Directory.Move needs a destination that does not exist, so the old install is
                // deleted first and the temporary directory is then renamed into place.
                DeleteDirectoryRecursiveIfExists(destinationPath);
                Directory.Move(tmpPath, destinationPath);

                return true;
            } catch (Exception e) {
                HandleExtractException(e, handle, tmpPath);
                return false;
            } finally {
                // This runs on success, failure and cancellation; after a successful move the
                // temporary path no longer exists and nothing is deleted.
                DeleteDirectoryRecursiveIfExists(tmpPath);
            }
        }

        private static bool HasEnoughDiskSpace(ProductInstallationHandle handle, string destinationPath, long size) {
            // A relative path such as games\app has no root and is reported as DiskNotFound.
            var rootPath = Path.GetPathRoot(destinationPath);
            if (string.IsNullOrWhiteSpace(rootPath)) {
                handle.Failed(ProductInstallationStatus.DiskNotFound);
                return false;
            }

            var drive = new DriveInfo(rootPath);
            if (!drive.IsReady) {
                handle.Failed(ProductInstallationStatus.DiskNotReady);
                return false;
            }

            if (drive.AvailableFreeSpace < size) {
                handle.Failed(ProductInstallationStatus.DiskFull);
                return false;
            }

            return true;
        }

        private void HandleExtractException(Exception e, ProductInstallationHandle handle, string tmpPath) {
            DeleteDirectoryRecursiveIfExists(tmpPath);
            // The order of the cases matters: each case with an HResult filter must stay above the
            // general UnauthorizedAccessException or IOException case, which would otherwise catch
            // it. OperationCanceledException also matches TaskCanceledException.
            switch (e) {
                // Operation cancelled
                case OperationCanceledException:
                    handle.Cancelled();
                    break;
                // Access denied
                case UnauthorizedAccessException when e.HResult == WindowsErrorCodes.ACCESS_DENIED:
                    _logger.LogDebug("Access denied on extracting");
                    handle.Failed(ProductInstallationStatus.AccessDenied);
                    break;
                case UnauthorizedAccessException:
                    _logger.LogWarning(e, "Unknown extract access exception");
                    handle.Failed(ProductInstallationStatus.AccessDenied, e.Message);
                    break;
                // Sharing or lock violation
                case IOException when e.HResult is WindowsErrorCodes.SHARING_VIOLATION or WindowsErrorCodes.LOCK_VIOLATION:
                    _logger.LogDebug(e, "Sharing or lock violation on extracting");
                    handle.Failed(ProductInstallationStatus.SharingOrLockViolation);
                    break;
                // Disk full
                case IOException when e.HResult is WindowsErrorCodes.HANDLE_DISK_FULL or WindowsErrorCodes.DISK_FULL:
                    _logger.LogDebug(e, "Disk is full on extracting");
                    handle.Failed(ProductInstallationStatus.DiskFull);
                    break;
                // Any other IO error, and below it any other exception type, is logged as critical
                // and passes the exception message to the handle.
                case IOException:
                    _logger.LogCritical(e, "Unknown IO extract exception");
                    handle.Failed(ProductInstallationStatus.UnknownException, e.Message);
                    break;
                default:
                    _logger.LogCritical(e, "Unknown extract exception");
                    handle.Failed(ProductInstallationStatus.UnknownException, e.Message);
                    break;
            }
        }

        private void DeleteDirectoryRecursiveIfExists(string path) {
            if (Directory.Exists(path)) {
                Directory.Delete(path, true);
            }
        }
    }
}
