/*
 * Sends a license activation request as JSON through the injected HttpClient and returns the
 * response body, read as plain text, as the activation JWT.
 */
using System.Net.Http.Json;
using Launcher.Security.License.Services;
using Launcher.Shared.Contracts;

namespace Launcher.Infrastructure.License;

public sealed class HttpLicenseApiClient : ILicenseApi
{
    private readonly HttpClient _httpClient;

    public HttpLicenseApiClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }


    public async Task<ActivateLicenseResponse> ActivateAsync(
        ActivateLicenseRequest request,
        CancellationToken cancellationToken = default)
    {
        // The relative path resolves against the client's BaseAddress, so that address must be
        // set.
        var response = await _httpClient.PostAsJsonAsync("api/activation/activate", request, cancellationToken);
        response.EnsureSuccessStatusCode();
        // The body is kept as the raw token string rather than parsed as JSON.
        var jwt = await response.Content.ReadAsStringAsync(cancellationToken);
        return new ActivateLicenseResponse(jwt);
    }
}
