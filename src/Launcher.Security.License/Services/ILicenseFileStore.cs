/*
 * Saves license XML per product code and finds it again; LicenseService saves after a successful
 * activation and validates the file at the path ResolvePathAsync returns.
 */
namespace Launcher.Security.License.Services;

public interface ILicenseFileStore
{
    Task<string> SaveAsync(
        string productCode, 
        string licenseXml, 
        CancellationToken cancellationToken = default);

    Task<string> LoadAsync(
        string productCode,
        string productName,
        CancellationToken cancellationToken = default);

    Task<string> ResolvePathAsync(
        string productCode,
        string productName,
        CancellationToken cancellationToken = default);
}
