/*
 * Outcomes of validating a product destination path, from valid to specific rejection reasons.
 */
namespace Launcher.Core.Product.Models;

public enum ProductDestPathValidationStatus
{
    Valid,
    PathEmpty,
    PathTooLong,
    PathNotFullyQualified,
    PathInvalidChars,
    DirectoryNotEmpty,
    UnknownException
}
