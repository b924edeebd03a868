/*
 * Request and response records for license activation.
 */
using System.Text.Json.Serialization;

namespace Launcher.Shared.Contracts;

/// <summary>
/// The JSON names key, machineId and productCode differ from the C# property names, so serialized
/// payloads use those names.
/// </summary>
public sealed record ActivateLicenseRequest(
    [property: JsonPropertyName("key")] string LicenseKey,
    [property: JsonPropertyName("machineId")] string DeviceId,
    [property: JsonPropertyName("productCode")] string ProductCode);

/// <summary>
/// ServerTime is optional and defaults to null when omitted.
/// </summary>
public sealed record ActivateLicenseResponse(string LicenseXml, ServerTimeDto? ServerTime = null);
