using Downloader;
using Launcher.Core;
using Launcher.Core.Device;
using Launcher.Core.Hardware;
using Launcher.Core.Net;
using Launcher.Core.Product;
using Launcher.Core.Product.Repositories;
using Launcher.Core.Product.Services;
using Launcher.Core.Registration;
using Launcher.Core.SelfUpdate;
using Launcher.Infrastructure.Configuration;
using Launcher.Infrastructure.Device;
using Launcher.Infrastructure.Hardware;
using Launcher.Infrastructure.License;
using Launcher.Infrastructure.Net;
using Launcher.Infrastructure.Product.Asset;
using Launcher.Infrastructure.Product.Deployment;
using Launcher.Infrastructure.Product.Info;
using Launcher.Infrastructure.Product.Launch;
using Launcher.Infrastructure.SelfUpdate;
using Launcher.Security.License;
using Launcher.Security.License.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

#pragma warning disable CA1416

namespace Launcher.Infrastructure;

public static class DependencyInjection
{
    public static IServiceCollection AddInfrastructure(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<BackendOptions>(configuration.GetSection(BackendOptions.SECTION_NAME));
        services.Configure<ProductBackendOptions>(configuration.GetSection(ProductBackendOptions.SECTION_NAME));
        services.Configure<ProductStorageOptions>(configuration.GetSection(ProductStorageOptions.SECTION_NAME));
        services.Configure<ProductLaunchOptions>(configuration.GetSection(ProductLaunchOptions.SECTION_NAME));
        services.Configure<LicenseOptions>(configuration.GetSection(LicenseOptions.SECTION_NAME));

        var backend = configuration.GetSection(BackendOptions.SECTION_NAME).Get<BackendOptions>() ?? new BackendOptions();
        var productBackend = configuration.GetSection(ProductBackendOptions.SECTION_NAME).Get<ProductBackendOptions>() ?? new ProductBackendOptions();
        var license = configuration.GetSection(LicenseOptions.SECTION_NAME).Get<LicenseOptions>();
        if (!string.IsNullOrWhiteSpace(license?.PublicKeyXml))
        {
            LicenseConsts.PublicKeyXml = license.PublicKeyXml;
        }

        // Device and host
        services.AddSingleton<IDeviceIdProvider, WmiDeviceIdProvider>();
        services.AddSingleton<IRegistrationService, WindowsRegistrationService>();
        services.AddSingleton<IVirtualKeyboardService, WindowsVirtualKeyboardService>();
        services.AddTransient<DeviceIdHeaderHandler>();

        // Backend clients
        void ConfigureBackend(HttpClient client)
        {
            client.BaseAddress = new Uri(backend.BaseUrl);
            client.Timeout = TimeSpan.FromMilliseconds(backend.Timeout);
        }

        services.AddHttpClient<ILicenseApi, HttpLicenseApiClient>(ConfigureBackend).AddHttpMessageHandler<DeviceIdHeaderHandler>();
        services.AddHttpClient<ISelfUpdateApi, HttpSelfUpdateApiClient>(ConfigureBackend).AddHttpMessageHandler<DeviceIdHeaderHandler>();
        if (backend.Mode == BackendMode.Real)
        {
            services.AddHttpClient<IProductRemoteInfoApi, HttpProductRemoteInfoApiClient>(ConfigureBackend).AddHttpMessageHandler<DeviceIdHeaderHandler>();
            services.AddHttpClient<INetStatusService, NetStatusService>(client => client.Timeout = TimeSpan.FromMilliseconds(backend.Timeout));
        }
        else
        {
            services.AddSingleton<IProductRemoteInfoApi, MockProductRemoteInfoApiClient>();
            services.AddSingleton<INetStatusService, MockNetStatusService>();
        }

        // Downloads
        services.AddSingleton(new DownloadConfiguration
        {
            ChunkCount = productBackend.ChunkCount,
            ParallelDownload = productBackend.DownloaderParallel,
            MaximumBytesPerSecond = productBackend.MaximumBytesPerSecond,
        });
        services.AddTransient<IDownloadService, DownloadService>();
        if (productBackend.DownloaderMode == BackendMode.Real)
        {
            services.AddSingleton<IProductDownloader, RealProductDownloader>();
            services.AddSingleton<IProductAssetDownloader, RealProductAssetDownloader>();
        }
        else
        {
            services.AddSingleton<IProductDownloader, MockProductDownloader>();
            services.AddSingleton<IProductAssetDownloader, MockProductAssetDownloader>();
        }

        // Licence
        services.AddSingleton<ILicenseFileStore, LicenseFileStore>();

        // Products
        services.AddSingleton<IProductRemoteInfoRepository, ProductRemoteInfoRepository>();
        services.AddSingleton<IProductInstalledInfoRepository, ProductInstalledInfoRepository>();
        services.AddSingleton<IProductAssetStore, ProductAssetStore>();
        services.AddSingleton<ProductInstallationManifestStore>();
        services.AddSingleton<ProductBuildManifestLocator>();
        services.AddSingleton<ProductInstallationResolver>();
        services.AddSingleton<IProductPackageVerifier, ProductPackageVerifier>();
        services.AddSingleton<IProductDestPathValidator, ProductDestPathValidator>();
        services.AddSingleton<IProductInstaller, ProductInstaller>();
        services.AddSingleton<IProductLaunchProcessor, WindowsProductLaunchProcessor>();
        services.AddSingleton<IProductHandshakeServer, ProductHandshakeServer>();

        return services;
    }
}
