/*
 * Builds dialog view models through ActivatorUtilities, which takes the caller-supplied values
 * (dialog data and a close callback) as constructor arguments and resolves every other constructor
 * parameter from the dependency-injection container. Each method maps one dialog kind to its view
 * model type, so a new dialog type needs a matching method here.
 */
using Launcher.App.ViewModels.Dialogs;
using Launcher.Core.Product.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Launcher.App.Dialog;

/// <summary>
/// DI를 통해 다이얼로그 ViewModel을 생성합니다.
/// </summary>
public class DialogViewModelFactory
{
    /// <summary>
    /// The container that supplies any view-model constructor dependency the caller does not pass
    /// explicitly.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;

    public DialogViewModelFactory(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public AboutDialogViewModel About(Action closeAction)
    {
        // Only the close callback is supplied here, so if a constructor parameter is neither
        // passed nor registered in the container, CreateInstance throws at this call.
        return ActivatorUtilities.CreateInstance<AboutDialogViewModel>(_serviceProvider, closeAction);
    }

    public ErrorDialogViewModel Error(string message, Action closeAction)
    {
        return ActivatorUtilities.CreateInstance<ErrorDialogViewModel>(_serviceProvider, message, closeAction);
    }

    public ProductDeploymentDialogViewModel ProductDeployment(ProductRemoteInfo remoteInfo, Action closeAction)
    {
        return ActivatorUtilities.CreateInstance<ProductDeploymentDialogViewModel>(_serviceProvider, remoteInfo, closeAction);
    }

    public SupportDialogViewModel Support(Action closeAction)
    {
        return ActivatorUtilities.CreateInstance<SupportDialogViewModel>(_serviceProvider, closeAction);
    }

    public LicenseActivationDialogViewModel LicenseActivation(string productCode, Action closeAction)
    {
        return ActivatorUtilities.CreateInstance<LicenseActivationDialogViewModel>(_serviceProvider, productCode, closeAction);
    }

    public ProductInstallationResolveDialogViewModel InstallationResolve(ProductRemoteInfo remoteInfo, Action closeAction)
    {
        return ActivatorUtilities.CreateInstance<ProductInstallationResolveDialogViewModel>(_serviceProvider, remoteInfo, closeAction);
    }

    public SelfUpdateDialogViewModel SelfUpdate(bool isForce, string downloadUrl, string releaseNotes, Action closeAction)
    {
        // Explicit arguments are matched to constructor parameters by type, so these two strings
        // must stay in the order the view model's constructor expects.
        return ActivatorUtilities.CreateInstance<SelfUpdateDialogViewModel>(_serviceProvider, isForce, downloadUrl, releaseNotes, closeAction);
    }

    public ProductUninstallDialogViewModel ProductUninstall(
        string productCode, string productName,
        ProductInstallationManifest? manifest, Action closeAction)
    {
        // The manifest may be null and is forwarded unchanged.
        return ActivatorUtilities.CreateInstance<ProductUninstallDialogViewModel>(
            _serviceProvider, productCode, productName, manifest, closeAction);
    }

    public ImageDialogViewModel Image(IReadOnlyList<string> pathsOrUrls, int startIndex, Action closeAction)
    {
        return ActivatorUtilities.CreateInstance<ImageDialogViewModel>(
            _serviceProvider, pathsOrUrls, startIndex, closeAction);
    }
}
