/*
 * Fetches the full list of remote product DTOs defined in the shared contracts.
 */
using Launcher.Shared.Contracts;

namespace Launcher.Core.Product.Services;

public interface IProductRemoteInfoApi
{
    Task<IReadOnlyList<ProductRemoteInfoDto>> FetchAllAsync(
        CancellationToken cancellationToken = default);
}
