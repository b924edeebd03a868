/*
 * Repository for remote product info: fetch the full list, or a single product looked up by its
 * code.
 */
using Launcher.Core.Product.Models;

namespace Launcher.Core.Product.Repositories;

public interface IProductRemoteInfoRepository
{
    Task<IReadOnlyList<ProductRemoteInfo>> FetchAllAsync(
        CancellationToken cancellationToken = default);

    Task<ProductRemoteInfo> FetchByCodeAsync(
        string code,
        CancellationToken cancellationToken = default);
}
