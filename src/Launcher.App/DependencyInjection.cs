/*
 * Registers the app's view models, dialog factory and two monitors in the service container. Each
 * view model and the factory is a singleton, so every resolver shares one instance; the monitors
 * are hosted services, which run when the host starts rather than when resolved.
 */
using Launcher.App.Dialog;
using Launcher.App.Monitor;
using Launcher.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace Launcher.App;
public static class DependencyInjection
{
    public static IServiceCollection AddApp(this IServiceCollection services)
    {
        // MVVM
        services.AddSingleton<MainViewModel>();
        services.AddSingleton<MenuBarViewModel>();      
        services.AddSingleton<ProductActiveDeploymentViewModel>();
        services.AddSingleton<ProductCatalogViewModel>();
        services.AddSingleton<ProductDetailsViewModel>();
        services.AddSingleton<ProductGlobalDeploymentViewModel>();
        services.AddSingleton<ProductCategoriesViewModel>();
     
        services.AddSingleton<ProductCatalogPlaceholderViewModel>();
        services.AddSingleton<ProductFiltersViewModel>();

        // Dialogue
        services.AddSingleton<DialogViewModelFactory>();

        // Monitore
        services.AddHostedService<ErrorMonitor>();
        services.AddHostedService<LicenseValidationErrorMonitor>();

        // Returns the same collection so registration calls can be chained.
        return services;
    }
}
