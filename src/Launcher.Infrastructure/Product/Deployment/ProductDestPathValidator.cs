using Launcher.Core.Product.Models;
using Launcher.Core.Product.Services;
using Microsoft.Extensions.Logging;

namespace Launcher.Infrastructure.Product.Deployment;

/// <summary>
/// Checks a destination folder picked for an install: a full path, no invalid characters, not too
/// long, and empty if it exists.
/// </summary>
public sealed class ProductDestPathValidator(ILogger<ProductDestPathValidator> logger) : IProductDestPathValidator
{
    private const int MAX_PATH_LENGTH = 260;

    public ProductDestPathValidationResult Validate(string path)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(path))
                return new(ProductDestPathValidationStatus.PathEmpty);

            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return new(ProductDestPathValidationStatus.PathInvalidChars, path);

            if (!Path.IsPathFullyQualified(path))
                return new(ProductDestPathValidationStatus.PathNotFullyQualified, path);

            if (Path.GetFullPath(path).Length >= MAX_PATH_LENGTH)
                return new(ProductDestPathValidationStatus.PathTooLong, path);

            if (Directory.Exists(path) && Directory.EnumerateFileSystemEntries(path).Any())
                return new(ProductDestPathValidationStatus.DirectoryNotEmpty, path);

            return new(ProductDestPathValidationStatus.Valid);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Exception on validating destination path: {Path}", path);
            return new(ProductDestPathValidationStatus.UnknownException, e.Message);
        }
    }
}
