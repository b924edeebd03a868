/*
 * Checks that a directory holds a finished product build and, if it does, records it in the
 * installation manifest store. Resolve and ResolveAsync both run the same Validate chain, which
 * checks for a non-blank path, a main executable on disk, a build manifest from the locator, a
 * matching product code and, when one is requested, an exact version. Only a passing check creates
 * a ProductInstallationManifest stamped with the current time and adds it to the store. Every
 * failure, including a thrown exception, comes back as a failed result with a status.
 */
using System.IO;
using Launcher.Core.Product.Models;
using Microsoft.Extensions.Logging;
using Semver;

namespace Launcher.Infrastructure.Product.Deployment {
    /// <summary>
    ///     Сервис обнаружения готового продукта, его обработки и обеспечения его работоспособности.
    /// </summary>
    public class ProductInstallationResolver(
        ProductBuildManifestLocator buildManifestLocator,
        ProductInstallationManifestStore installationManifestStore,
        ILogger<ProductInstallationResolver> logger) {
        private readonly ProductBuildManifestLocator _buildManifestLocator = buildManifestLocator;
        private readonly ProductInstallationManifestStore _installationManifestStore = installationManifestStore;
        private readonly ILogger<ProductInstallationResolver> _logger = logger;

        /// <summary>
        ///     Синхронно получить информацию о готовом продукте.
        /// </summary>
        public ProductInstallationResolveResult Resolve(string rootPath, string productCode, SemVersion? version = null) {
            // Any exception from validation, the file search or the store is logged as critical
            // and turned into an UnknownException result carrying the exception message, so
            // callers receive a result instead of an exception.
            try {
                var (mainExePath, validateResult) = Validate(rootPath, productCode, version);
                if (validateResult != null) {
                    return validateResult;
                }

                if (mainExePath == null)
                    return ProductInstallationResolveResult.Failed(ProductInstallationResolveStatus.ExeNotFound, null);
                // The manifest is added to the store only after every check has passed, so a
                // failed resolve leaves the store unchanged.
                var installationManifest = new ProductInstallationManifest(rootPath, mainExePath, DateTimeOffset.Now);
                _installationManifestStore.Add(installationManifest);

                return ProductInstallationResolveResult.Succeeded(installationManifest);
            } catch (Exception e) {
                _logger.LogCritical(e, "Unknown exception");
                return ProductInstallationResolveResult.Failed(ProductInstallationResolveStatus.UnknownException, e.Message);
            }
        }

        /// <summary>
        ///     Асинхронно получить информацию о готовом продукте.
        /// </summary>
        public async Task<ProductInstallationResolveResult> ResolveAsync(string rootPath, string productCode, SemVersion? version = null,
            CancellationToken cancellationToken = default) {
            // The catch also wraps the awaited AddAsync, so if it throws on cancellation, that is
            // reported as UnknownException rather than propagated.
            try {
                var (mainExePath, validateResult) = Validate(rootPath, productCode, version);
                if (validateResult != null) {
                    return validateResult;
                }

                if (mainExePath == null)
                    return ProductInstallationResolveResult.Failed(ProductInstallationResolveStatus.ExeNotFound, null);
                var installationManifest = new ProductInstallationManifest(rootPath, mainExePath, DateTimeOffset.Now);
                await _installationManifestStore.AddAsync(installationManifest, cancellationToken);

                return ProductInstallationResolveResult.Succeeded(installationManifest);
            } catch (Exception e) {
                _logger.LogCritical(e, "Unknown exception");
                return ProductInstallationResolveResult.Failed(ProductInstallationResolveStatus.UnknownException, e.Message);
            }
        }

        /// <summary>
        /// Валидирует продукт на корректность.
        /// </summary>
        private (string? MainExePath, ProductInstallationResolveResult? Error) Validate(string rootPath, string productCode, SemVersion? version = null) {
            // Checks run in a fixed order and stop at the first failure, so a missing executable
            // is reported even when the build manifest is also absent. The returned tuple carries
            // a path only when no error is set.
            if (string.IsNullOrWhiteSpace(rootPath)) {
                _logger.LogWarning("Path is empty");
                return (null, ProductInstallationResolveResult.Failed(ProductInstallationResolveStatus.PathEmpty, null));
            }

            // A rootPath that does not exist makes Directory.GetFiles throw, which reaches the
            // callers' catch and becomes UnknownException rather than ExeNotFound.
            var mainExePath = FindMainExe(rootPath);
            if (mainExePath == null) {
                _logger.LogError("Exe file not found: {RootPath}", rootPath);
                return (null, ProductInstallationResolveResult.Failed(ProductInstallationResolveStatus.ExeNotFound, null));
            }

            var buildManifest = _buildManifestLocator.Locate(rootPath);
            if (buildManifest == null) {
                _logger.LogError("Build manifest not found: {RootPath}", rootPath);
                return (null, ProductInstallationResolveResult.Failed(ProductInstallationResolveStatus.BuildManifestNotFound, null));
            }

            if (buildManifest.ProductCode != productCode) {
                _logger.LogError("Wrong product code: expected={Expected}, actual={Actual}", productCode, buildManifest.ProductCode);
                return (null, ProductInstallationResolveResult.Failed(ProductInstallationResolveStatus.WrongCode, null));
            }

            if (!CheckVersion(buildManifest, version)) {
                _logger.LogError("Wrong version: expected={Expected}, actual={Actual}", version, buildManifest.Version);
                return (null, ProductInstallationResolveResult.Failed(ProductInstallationResolveStatus.WrongVersion, null));
            }

            return (mainExePath, null);
        }


        /// <summary>
        /// Searches all subdirectories and drops any executable whose file name contains "crash" in
        /// any letter case, so CrashReporter.exe is skipped. The first remaining path is taken as
        /// the main executable, or null if none is left.
        /// </summary>
        private static string? FindMainExe(string rootPath) =>
            Directory.GetFiles(rootPath, "*.exe", SearchOption.AllDirectories)
                .Where(x => !Path.GetFileName(x).Contains("crash", StringComparison.OrdinalIgnoreCase))
                .ToArray()
                .FirstOrDefault();

        private static bool CheckVersion(ProductBuildManifest buildManifest, SemVersion? version) {
            // A null version accepts any build. Otherwise the manifest's version string must parse
            // and equal the requested one, so "1.3.0" fails a request for 1.2.0, and an unparsable
            // string always fails.
            if (version == null) return true;
            return SemVersion.TryParse(buildManifest.Version, out var actualVersion) && actualVersion.Equals(version);
        }
    }
}
