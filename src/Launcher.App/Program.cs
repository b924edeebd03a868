using Avalonia;
using ReactiveUI.Avalonia;
using Launcher.Core;
using Launcher.Core.CommandLine;
using Launcher.Infrastructure;
using Launcher.Security;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;
using Velopack;

namespace Launcher.App;

internal static class Program
{
    private static Mutex? _mutex;

    [STAThread]
    public static void Main(string[] args)
    {
        // Controllo applicazione mutiltpla
        _mutex = new Mutex(initiallyOwned: true, name: "SelraroHubMutex", out bool createdNew);

        if (!createdNew)
        {
            // Istanza singola: termino qui
            return;
        }

        VelopackApp.Build().Run();

        var commandLineArgs = CommandLineParser.Parse(args);

        var builder = Microsoft.Extensions.Hosting.Host
            .CreateApplicationBuilder(args);

        // Configurazione esterna
        builder.Configuration
            .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
            .AddJsonFile($"appsettings.{builder.Environment.EnvironmentName}.json",
                         optional: true, reloadOnChange: true)
            .AddEnvironmentVariables();

        // Logging configuration
        Log.Logger = new LoggerConfiguration()
            .ReadFrom.Configuration(builder.Configuration)
            .CreateLogger();

        builder.Logging.ClearProviders();
        builder.Logging.AddSerilog(Log.Logger, dispose: true);

        // Registrazione argomenti riga di comando in DI
        builder.Services.AddSingleton(commandLineArgs);

        // Inizializzazione Singleton di Core
        builder.Services.AddCore();

        // Inizializzazione Singleton di Security
        builder.Services.AddSecurity(builder.Configuration);

        // Registrazione servizi infrastrutturali
        builder.Services.AddInfrastructure(builder.Configuration);

        // Registrazione servizi applicativi (ViewModel, QueryService, ecc.)
        builder.Services.AddApp();

        using var host = builder.Build();

        // Avvio del generic host in background (monitor, logging, ecc.)
        host.StartAsync().GetAwaiter().GetResult();

        try
        {
            // Avvio lifetime Avalonia basato sul container DI del host
            var services = host.Services;

            AppBuilder.Configure(() => new App(services))
                      .UsePlatformDetect()
                      .UseReactiveUI(_ => { })
                      .StartWithClassicDesktopLifetime(args);
        }
        finally
        {
            // Graceful shutdown del generic host
            host.Services
                .GetRequiredService<ILoggerFactory>()
                .CreateLogger("Shutdown")
                .LogInformation("Shutting down launcher host.");

            host.StopAsync().GetAwaiter().GetResult();
            Log.CloseAndFlush();
        }
    }
}
