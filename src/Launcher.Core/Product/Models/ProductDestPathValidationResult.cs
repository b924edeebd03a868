/*
 * Pairs a destination-path check status with an optional explanatory message.
 */
namespace Launcher.Core.Product.Models;

public record ProductDestPathValidationResult(
    ProductDestPathValidationStatus Status,
    string? Message = null);
