/*
 * Serves the remote product catalogue from a local JSON file, 'mock/product_remote_infos.json',
 * resolved against the current working directory. It returns an empty list when the file is
 * missing or holds null; otherwise it pauses two seconds and returns the parsed entries.
 */
using Launcher.Core.Product.Services;
using Launcher.Shared.Contracts;
using System.IO;
using System.Net.Http;
using System.Text.Json;

namespace Launcher.Infrastructure.Product.Info;

public sealed class MockProductRemoteInfoApiClient : IProductRemoteInfoApi
{
    public async Task<IReadOnlyList<ProductRemoteInfoDto>> FetchAllAsync(CancellationToken cancellationToken = default)
    {
        string path = Path.Combine("mock", "product_remote_infos.json");

        if (!File.Exists(path))
        {
            return [];
        }

        await using FileStream stream = File.OpenRead(path);
        ProductRemoteInfoDto[]? dtos = await JsonSerializer.DeserializeAsync<ProductRemoteInfoDto[]>(stream, cancellationToken: cancellationToken);

        if (dtos == null)
        {
            return [];
        }

        // The pause is cancellable; a cancelled token throws here instead of returning the data.
        await Task.Delay(TimeSpan.FromSeconds(2), cancellationToken);

        return dtos;
    }
}
