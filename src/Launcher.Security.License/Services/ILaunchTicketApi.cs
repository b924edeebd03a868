/*
 * Contract for requesting a launch ticket from a remote service, with optional cancellation.
 */
using Launcher.Shared.Contracts;

namespace Launcher.Security.License.Services;

public interface ILaunchTicketApi
{
    Task<LaunchTicketResponse> GetLaunchTicketAsync(LaunchTicketRequest request, CancellationToken cancellationToken = default);
}
