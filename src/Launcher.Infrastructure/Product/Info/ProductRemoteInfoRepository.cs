/*
 * Turns the catalogue returned by the remote info API into domain objects and keeps only entries
 * that pass validation. Each DTO is checked field by field, and every problem is logged as a
 * warning with the product code. Any failure drops that entry without stopping the others.
 * FetchByCodeAsync reuses the full fetch and picks the first entry whose code matches exactly.
 */
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Repositories;
using Launcher.Core.Product.Services;
using Launcher.Shared.Contracts;
using Microsoft.Extensions.Logging;
using Semver;
using System.Diagnostics.CodeAnalysis;

namespace Launcher.Infrastructure.Product.Info;

public sealed class ProductRemoteInfoRepository : IProductRemoteInfoRepository
{
    private readonly IProductRemoteInfoApi _remoteInfoApi;
    private readonly ILogger<ProductRemoteInfoRepository> _logger;

    public ProductRemoteInfoRepository(IProductRemoteInfoApi remoteInfoApi, ILogger<ProductRemoteInfoRepository> logger)
    {
        _remoteInfoApi = remoteInfoApi;
        _logger = logger;
    }

    public async Task<IReadOnlyList<ProductRemoteInfo>> FetchAllAsync(CancellationToken cancellationToken = default)
    {
        IReadOnlyList<ProductRemoteInfoDto> dtos = await _remoteInfoApi.FetchAllAsync(cancellationToken);
        List<ProductRemoteInfo> productInfos = new();

        // A null result from the API is treated as an empty catalogue.
        foreach (ProductRemoteInfoDto dto in dtos ?? [])
        {
            if (TryMapDtoToDomain(dto, out ProductRemoteInfo? productInfo))
            {
                productInfos.Add(productInfo);
            }
        }

        return productInfos;
    }

    public async Task<ProductRemoteInfo?> FetchByCodeAsync(string code, CancellationToken cancellationToken = default)
    {
        IReadOnlyList<ProductRemoteInfo> productInfos = await FetchAllAsync(cancellationToken);
        // Each lookup fetches and maps the whole catalogue again. Matching is ordinal and
        // case-sensitive, and null is returned when no valid entry has that code.
        return productInfos.FirstOrDefault(i => i.Code == code);
    }

    private bool TryMapDtoToDomain(ProductRemoteInfoDto dto, [NotNullWhen(true)] out ProductRemoteInfo? productInfo)
    {
        productInfo = null;
        // All checks run even after one fails, so a bad entry logs every problem it has, not just
        // the first.
        bool success = true;

        if (string.IsNullOrWhiteSpace(dto.ProductCode))
        {
            // With no product code to identify the entry, the name is logged instead.
            _logger.LogWarning("Product code is missing. Product name placeholder: {Name}", dto.Name);
            success = false;
        }

        if (string.IsNullOrWhiteSpace(dto.Name))
        {
            _logger.LogWarning("Name is missing: {ProductCode}", dto.ProductCode);
            success = false;
        }

        // An entry with no localized names is rejected, as are entries with empty descriptions or
        // screenshot lists below.
        if (dto.LocNames.Count == 0)
        {
            _logger.LogWarning("Loc names are empty: {ProductCode}", dto.ProductCode);
            success = false;
        }

        // Both versions must parse as semantic versions such as '1.4.0' or '2.0.0-beta.1'; an
        // unparsable latest or minimum version rejects the entry.
        if (!SemVersion.TryParse(dto.LatestVersion, out SemVersion? latestVersion))
        {
            _logger.LogWarning("Failed to parse latest version: {ProductCode}, {LatestVersion}", dto.ProductCode, dto.LatestVersion);
            success = false;
        }

        if (!SemVersion.TryParse(dto.MinVersion, out SemVersion? minVersion))
        {
            _logger.LogWarning("Failed to parse min version: {ProductCode}, {MinVersion}", dto.ProductCode, dto.MinVersion);
            success = false;
        }

        if (string.IsNullOrWhiteSpace(dto.Checksum))
        {
            _logger.LogWarning("Checksum is missing: {ProductCode}", dto.ProductCode);
            success = false;
        }

        if (dto.Descriptions.Count == 0)
        {
            _logger.LogWarning("Descriptions are empty: {ProductCode}", dto.ProductCode);
            success = false;
        }

        if (dto.ScreenshotUrls.Count == 0)
        {
            _logger.LogWarning("Screenshot URLs are empty: {ProductCode}", dto.ProductCode);
            success = false;
        }

        if (string.IsNullOrWhiteSpace(dto.IconUrl))
        {
            _logger.LogWarning("Icon URL is missing: {ProductCode}", dto.ProductCode);
            success = false;
        }

        if (string.IsNullOrWhiteSpace(dto.DownloadUrl))
        {
            _logger.LogWarning("Download URL is missing: {ProductCode}", dto.ProductCode);
            success = false;
        }

        // The version null checks repeat what success already implies; they let nullable analysis
        // treat both versions as non-null in the constructor call.
        if (!success || latestVersion == null || minVersion == null)
        {
            return false;
        }

        // The ! operators rest on the IsNullOrWhiteSpace checks above, and Size is taken as given.
        // Categories is not validated: Enum.TryParse accepts a member name or number
        // case-sensitively, and anything else, null included, falls back to
        // ProductCategories.None.
        productInfo = new ProductRemoteInfo
        (
            dto.ProductCode!,
            dto.Name!,
            new LocStrings(dto.LocNames),
            latestVersion,
            minVersion,
            dto.Size,
            dto.Checksum!,
            new LocStrings(dto.Descriptions),
            dto.ScreenshotUrls,
            dto.IconUrl!,
            dto.DownloadUrl!,
            Enum.TryParse(dto.Categories, out ProductCategories categories) ? categories : ProductCategories.None
        );

        return true;
    }
}
