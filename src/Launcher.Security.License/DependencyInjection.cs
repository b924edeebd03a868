/*
 * Binds license storage options from the LicenseStorage configuration section and registers the
 * license validator, license service and Windows time validator as singletons, so each instance is
 * shared for the container's lifetime.
 */
using Launcher.Core.License;
using Launcher.Security.License;
using Launcher.Security.License.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Launcher.Security;

public static class DependencyInjection
{
    public static IServiceCollection AddSecurity(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        services.Configure<LicenseStorageOptions>(configuration.GetSection(LicenseStorageOptions.SECTION_NAME));

        services.AddSingleton<ILicenseValidator, RhinoLicenseValidator>();
        // Resolving LicenseService also needs the container to supply ILicenseApi,
        // IDeviceIdProvider, ILicenseFileStore and a logger.
        services.AddSingleton<ILicenseService, LicenseService>();

        services.AddSingleton<ITimeValidator, WindowsTimeValidator>();

        return services;
    }
}
