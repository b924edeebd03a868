/*
 * Sets up the Avalonia application from a dependency-injection container: the constructor resolves
 * keyboard, device-id and logging services, and initialization loads the XAML, the code-built
 * resources and styles, and a main window bound to the main view model on desktop lifetimes. Once
 * the framework is ready, it hooks process-wide exception events and class-wide TextBox focus
 * handlers, then logs the device id. Unobserved task exceptions are logged, marked observed and
 * forwarded as an error-dialog message on the UI thread. Unhandled exceptions are only logged.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Launcher.App.Dialog.Messages;
using Launcher.App.ViewModels;
using Launcher.Core.Device;
using Launcher.Core.Hardware;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Splat.Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;


namespace Launcher.App;

public class App : Application
{
    private readonly IServiceProvider _services;

    private readonly IVirtualKeyboardService _virtualKeyboardService;
    private readonly IDeviceIdProvider _deviceIdProvider;
    private readonly ILogger<App> _logger;

    public App(IServiceProvider services)
    {
        _services = services;
        // Points Splat's resolver at this container before any service is taken from it.
        _services.UseMicrosoftDependencyResolver();

        _virtualKeyboardService = _services.GetRequiredService<IVirtualKeyboardService>();
        _deviceIdProvider = _services.GetRequiredService<IDeviceIdProvider>();
        _logger = _services.GetRequiredService<ILogger<App>>();
    }

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);

        // The style sheet written in code, and the brushes it builds from the colour resources.
        CompiledAvaloniaXaml.StylesLoader.PopulateResources(this, Resources);
        var styles = new Avalonia.Styling.Styles();
        CompiledAvaloniaXaml.StylesLoader.Populate(_services, styles);
        Styles.Add(styles);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        AppDomain.CurrentDomain.UnhandledException += HandleUnhandledException;
        TaskScheduler.UnobservedTaskException += HandleUnobservedTaskException;

        if(ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var viewModel = _services.GetRequiredService<MainViewModel>();
            desktop.MainWindow = new Views.MainWindow
            {
                DataContext = viewModel
            };
        }

        base.OnFrameworkInitializationCompleted();

        // Class handlers run for every TextBox in any window, so one registration here covers all
        // text inputs.
        InputElement.GotFocusEvent.AddClassHandler<TextBox>(OnTextBoxGotFocus, RoutingStrategies.Bubble);
        InputElement.LostFocusEvent.AddClassHandler<TextBox>(OnTextBoxLostFocus, RoutingStrategies.Bubble);

        var deviceId = _deviceIdProvider.Get();
        _logger.LogInformation("Device ID: {DeviceId}", deviceId);
    }

    private void OnTextBoxGotFocus(TextBox textBox, RoutedEventArgs e)
    {
        try
        {
            // The on-screen keyboard is shown only when no physical keyboard is reported.
            if (!_virtualKeyboardService.IsPhysicalConnected())
            {
                _virtualKeyboardService.ShowVirtual();
            }
        }
        catch (Exception ex)
        {
            // Keyboard-service failures are logged and swallowed so they never escape the focus
            // event.
            _logger.LogCritical(ex, "Unknown error on text box got focus");
        }
    }

    private void OnTextBoxLostFocus(TextBox textBox, RoutedEventArgs e)
    {
    }

    private void HandleUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        _logger.LogCritical(e.Exception, "Unobserved task exception");
        SendOpenErrorDialogMessage(e.Exception.Message);
        // Marks the exception observed only after it has been logged and reported.
        e.SetObserved();
    }

    private void HandleUnhandledException(object sender, UnhandledExceptionEventArgs args)
    {
        var exception = (Exception)args.ExceptionObject;
        _logger.LogCritical(exception, "Unhandled exception");
    }

    private void SendOpenErrorDialogMessage(string message)
    {
        // UnobservedTaskException is raised on the finalizer thread, so the message is posted to
        // the UI thread without waiting for it.
        Dispatcher.UIThread.Post(() =>
        {
            try
            {
                // Only recipients registered for this message type receive it. With none
                // registered, the send does nothing.
                WeakReferenceMessenger.Default.Send(new OpenErrorDialogMessage(message));
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Exception on sending error dialog message");
            }
        });
    }
}
