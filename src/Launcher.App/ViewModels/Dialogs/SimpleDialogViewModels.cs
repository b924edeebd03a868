using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Launcher.App.Assets;
using Launcher.Core;
using Launcher.Core.License;
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Services;

namespace Launcher.App.ViewModels.Dialogs;

public sealed class AboutDialogViewModel(Action closeAction) : DialogViewModel(closeAction)
{
    public override string Title => StringRes.AboutDialogTitle;

    public string Version { get; } =
        Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? string.Empty;
}

public sealed class ErrorDialogViewModel(string message, Action closeAction) : DialogViewModel(closeAction)
{
    public override string Title => StringRes.ErrorDialogTitle;

    public string Message => message;
}

public sealed class SupportDialogViewModel(Action closeAction) : DialogViewModel(closeAction)
{
    public override string Title => StringRes.SupportDialogTitle;
}

public sealed partial class LicenseActivationDialogViewModel(string productCode, Action closeAction, ILicenseService licenseService)
    : DialogViewModel(closeAction)
{
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ActivateCommand))]
    private string _licenseKey = string.Empty;

    public override string Title => StringRes.LicenseActivationDialogTitle;

    /// <summary>
    /// Closes the dialog and sends the key; a refusal comes back as an error dialog.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanActivate))]
    private async Task Activate()
    {
        Close();
        await licenseService.ActivateAsync(LicenseKey.Trim(), productCode);
    }

    private bool CanActivate() => !string.IsNullOrWhiteSpace(LicenseKey);
}

public sealed partial class SelfUpdateDialogViewModel(bool isForce, string downloadUrl, string releaseNotes, Action closeAction, UrlOpener urlOpener)
    : DialogViewModel(closeAction)
{
    public override string Title => StringRes.SelfUpdateDialogTitle;

    public override bool CanClose => !isForce;

    public bool IsCritical => isForce;

    public string ReleaseNotes => releaseNotes;

    [RelayCommand]
    private void Update() => urlOpener.Open(downloadUrl);
}

public sealed partial class ProductUninstallDialogViewModel(
    string productCode,
    string productName,
    ProductInstallationManifest? manifest,
    Action closeAction,
    IProductInstaller installer) : DialogViewModel(closeAction)
{
    public override string Title => StringRes.ProductUninstallDialogTitle;

    public string ProductName => productName;

    [RelayCommand]
    private void Cancel() => Close();

    [RelayCommand]
    private async Task Confirm()
    {
        Close();
        if (manifest != null)
        {
            await installer.UninstallAsync(productCode, manifest);
        }
    }
}

public sealed partial class ImageDialogViewModel : DialogViewModel
{
    private readonly IReadOnlyList<string> _pathsOrUrls;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ImageUrl), nameof(HasNext), nameof(HasPrevious))]
    private int _index;

    public ImageDialogViewModel(IReadOnlyList<string> pathsOrUrls, int startIndex, Action closeAction) : base(closeAction)
    {
        _pathsOrUrls = pathsOrUrls;
        _index = Math.Clamp(startIndex, 0, Math.Max(0, pathsOrUrls.Count - 1));
    }

    public string? ImageUrl => _pathsOrUrls.Count > 0 ? _pathsOrUrls[Index] : null;

    public bool HasNext => Index < _pathsOrUrls.Count - 1;

    public bool HasPrevious => Index > 0;

    [RelayCommand]
    private void Next() => Index = Math.Min(Index + 1, _pathsOrUrls.Count - 1);

    [RelayCommand]
    private void Previous() => Index = Math.Max(Index - 1, 0);
}
