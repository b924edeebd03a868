/*
 * Fetches the launcher's own version data with a GET to "api/products/self-version-info". It maps
 * the JSON contract to a SelfVersionInfo, parsing the latest and minimum versions as semantic
 * versions and passing the download URL and release notes through unchanged.
 */
using System.Net.Http.Json;
using Launcher.Core.SelfUpdate;
using Launcher.Shared.Contracts;
using Semver;

namespace Launcher.Infrastructure.SelfUpdate;

public sealed class HttpSelfUpdateApiClient : ISelfUpdateApi
{
    private readonly HttpClient _httpClient;

    public HttpSelfUpdateApiClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<SelfVersionInfo> GetVersionInfoAsync(CancellationToken cancellationToken = default)
    {
        var dto = await _httpClient.GetFromJsonAsync<SelfVersionInfoDto>(
            "api/products/self-version-info", cancellationToken);

        return new SelfVersionInfo(
            SemVersion.Parse(dto!.LatestVersion),
            SemVersion.Parse(dto.MinVersion),
            dto.DownloadUrl,
            dto.ReleaseNotes);
    }
}
