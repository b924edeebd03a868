/*
 * Runs an async handshake for a product, given its license path.
 */
namespace Launcher.Core.Product.Services;

public interface IProductHandshakeServer
{
    Task PerformAsync(
        string productCode,
        string licensePath,
        CancellationToken cancellationToken = default);
}
