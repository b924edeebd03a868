// Stand-in for the Splat.Microsoft.Extensions.DependencyInjection package, which no registry here
// serves: only UseMicrosoftDependencyResolver, which App calls. It hands Splat's locator to the
// container: an unnamed service is looked up in the service provider first, then in the resolver
// Splat had before; registrations still go to that resolver, so ReactiveUI's own stay where they were.
using Splat;

namespace Splat.Microsoft.Extensions.DependencyInjection;

public static class ServiceProviderExtensions
{
    public static IServiceProvider UseMicrosoftDependencyResolver(this IServiceProvider serviceProvider)
    {
        AppLocator.SetLocator(new ServiceProviderResolver(serviceProvider, AppLocator.GetLocator()));
        return serviceProvider;
    }
}

/// <summary>
/// Unlike the package's MicrosoftDependencyResolver, which answers only from the service provider
/// and throws InvalidOperationException on any Register or Unregister call once built over a
/// provider, this resolver falls back to the previous locator. It also forwards every registration
/// to that locator.
/// </summary>
internal sealed class ServiceProviderResolver(IServiceProvider provider, IDependencyResolver inner) : IDependencyResolver
{
    public object? GetService(Type? serviceType) => (serviceType is null ? null : provider.GetService(serviceType)) ?? inner.GetService(serviceType);
    public object? GetService(Type? serviceType, string? contract) => contract is null ? GetService(serviceType) : inner.GetService(serviceType, contract);
    public T? GetService<T>() => (T?)GetService(typeof(T));
    public T? GetService<T>(string? contract) => (T?)GetService(typeof(T), contract);
    public IEnumerable<object> GetServices(Type? serviceType) => GetServices(serviceType, null);
    public IEnumerable<object> GetServices(Type? serviceType, string? contract) =>
        (contract is null && serviceType is not null ? provider.GetService(typeof(IEnumerable<>).MakeGenericType(serviceType)) as IEnumerable<object> : null) is { } found && found.Any()
            ? found
            : inner.GetServices(serviceType, contract);
    public IEnumerable<T> GetServices<T>() => GetServices(typeof(T)).Cast<T>();
    public IEnumerable<T> GetServices<T>(string? contract) => GetServices(typeof(T), contract).Cast<T>();

    public bool HasRegistration(Type? serviceType) => GetService(serviceType) is not null || inner.HasRegistration(serviceType);
    public bool HasRegistration(Type? serviceType, string? contract) => inner.HasRegistration(serviceType, contract);
    public bool HasRegistration<T>() => HasRegistration(typeof(T));
    public bool HasRegistration<T>(string? contract) => inner.HasRegistration<T>(contract);
    public void Register(Func<object?> factory, Type? serviceType) => inner.Register(factory, serviceType);
    public void Register(Func<object?> factory, Type? serviceType, string? contract) => inner.Register(factory, serviceType, contract);
    public void Register<T>(Func<T?> factory) => inner.Register(factory);
    public void Register<T>(Func<T?> factory, string? contract) => inner.Register(factory, contract);
    public void Register<TService, TImplementation>() where TService : class where TImplementation : class, TService, new() => inner.Register<TService, TImplementation>();
    public void Register<TService, TImplementation>(string? contract) where TService : class where TImplementation : class, TService, new() => inner.Register<TService, TImplementation>(contract);
    public void RegisterConstant<T>(T? value) where T : class => inner.RegisterConstant(value);
    public void RegisterConstant<T>(T? value, string? contract) where T : class => inner.RegisterConstant(value, contract);
    public void RegisterLazySingleton<T>(Func<T?> valueFactory) where T : class => inner.RegisterLazySingleton(valueFactory);
    public void RegisterLazySingleton<T>(Func<T?> valueFactory, string? contract) where T : class => inner.RegisterLazySingleton(valueFactory, contract);
    public IDisposable ServiceRegistrationCallback(Type serviceType, Action<IDisposable> callback) => inner.ServiceRegistrationCallback(serviceType, callback);
    public IDisposable ServiceRegistrationCallback(Type serviceType, string? contract, Action<IDisposable> callback) => inner.ServiceRegistrationCallback(serviceType, contract, callback);
    public IDisposable ServiceRegistrationCallback<T>(Action<IDisposable> callback) => inner.ServiceRegistrationCallback<T>(callback);
    public IDisposable ServiceRegistrationCallback<T>(string? contract, Action<IDisposable> callback) => inner.ServiceRegistrationCallback<T>(contract, callback);
    public void UnregisterAll(Type? serviceType) => inner.UnregisterAll(serviceType);
    public void UnregisterAll(Type? serviceType, string? contract) => inner.UnregisterAll(serviceType, contract);
    public void UnregisterAll<T>() => inner.UnregisterAll<T>();
    public void UnregisterAll<T>(string? contract) => inner.UnregisterAll<T>(contract);
    public void UnregisterCurrent(Type? serviceType) => inner.UnregisterCurrent(serviceType);
    public void UnregisterCurrent(Type? serviceType, string? contract) => inner.UnregisterCurrent(serviceType, contract);
    public void UnregisterCurrent<T>() => inner.UnregisterCurrent<T>();
    public void UnregisterCurrent<T>(string? contract) => inner.UnregisterCurrent<T>(contract);
    public void Dispose() => inner.Dispose();
}
