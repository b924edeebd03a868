/*
 * A launch ticket request, keyed by product and device, and its expiring response.
 */
namespace Launcher.Shared.Contracts;

public sealed record LaunchTicketRequest(string ProductId, string DeviceId);
public sealed record LaunchTicketResponse(string Ticket, DateTimeOffset ExpiresAtUtc);
