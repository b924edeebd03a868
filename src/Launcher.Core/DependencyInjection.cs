/*
 * Registers the core launcher services in a service collection. Five classes become singletons
 * shared across the app, and three become hosted services that the host starts and stops with its
 * own lifetime. The same collection is returned so calls can be chained.
 */
using Launcher.Core.License;
using Launcher.Core.Net;
using Launcher.Core.Product.Mediator;
using Launcher.Core.Product.Services;
using Launcher.Core.Registration;
using Launcher.Core.SelfUpdate;
using Microsoft.Extensions.DependencyInjection;

namespace Launcher.Core
{
    public static class DependencyInjection
    {
        public static IServiceCollection AddCore(this IServiceCollection services)
        {
            services.AddSingleton<ProductDeploymentManager>();
            services.AddSingleton<SelfUpdateService>();
            services.AddSingleton<ProductLaunchService>();
            services.AddSingleton<ProductModelManager>();
            services.AddSingleton<UrlOpener>();

            // The host starts these hosted services when it starts.
            services.AddHostedService<ProductAssetMediator>();
            services.AddHostedService<RegistrationWorker>();
            services.AddHostedService<LicensePollingService>();

            return services;
        }
    }
}
