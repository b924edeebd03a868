/*
 * Contract for sending an activation request; LicenseService reads the license XML from the
 * response.
 */
using Launcher.Shared.Contracts;

namespace Launcher.Security.License.Services;

public interface ILicenseApi
{
    Task<ActivateLicenseResponse> ActivateAsync(
        ActivateLicenseRequest request,
        CancellationToken cancellationToken = default);
}
