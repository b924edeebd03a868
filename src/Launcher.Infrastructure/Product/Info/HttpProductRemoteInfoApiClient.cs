/*
 * Fetches the product list with a GET to "api/products", relative to the injected HttpClient's
 * base address, and deserializes the JSON body.
 */
using System.Net.Http.Json;
using Launcher.Core.Product.Services;
using Launcher.Shared.Contracts;

namespace Launcher.Infrastructure.Product.Info;

public sealed class HttpProductRemoteInfoApiClient : IProductRemoteInfoApi
{
    private readonly HttpClient _httpClient;

    public HttpProductRemoteInfoApiClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public Task<IReadOnlyList<ProductRemoteInfoDto>?> FetchAllAsync(
        CancellationToken cancellationToken = default)
    {
        // A non-success status code throws HttpRequestException, and a JSON null body yields null.
        return _httpClient.GetFromJsonAsync<IReadOnlyList<ProductRemoteInfoDto>>(
            "api/products", cancellationToken);
    }
}
