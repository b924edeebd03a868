using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Launcher.App.Assets;
using Launcher.App.Utils;
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Services;
using Launcher.Infrastructure.Configuration;
using Microsoft.Extensions.Options;

namespace Launcher.App.ViewModels.Dialogs;

/// <summary>
/// A dialog that asks for a folder, typed or picked, and says why a wrong one is refused.
/// </summary>
public abstract partial class FolderDialogViewModel(Action closeAction) : DialogViewModel(closeAction)
{
    [ObservableProperty] private string _selectedPath = string.Empty;
    [ObservableProperty] private string? _errorMessage;

    protected abstract string PickerTitle { get; }

    public async Task BrowseFolderAsync(IStorageProvider storageProvider)
    {
        var folders = await storageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions { Title = PickerTitle });
        if (folders.Count > 0 && folders[0].TryGetLocalPath() is { } path)
        {
            SelectedPath = path;
        }
    }
}

public sealed partial class ProductDeploymentDialogViewModel : FolderDialogViewModel
{
    private readonly ProductRemoteInfo _remoteInfo;
    private readonly ProductDeploymentManager _deploymentManager;
    private readonly IProductDestPathValidator _validator;

    public ProductDeploymentDialogViewModel(
        ProductRemoteInfo remoteInfo,
        Action closeAction,
        ProductDeploymentManager deploymentManager,
        IProductDestPathValidator validator,
        IOptions<ProductStorageOptions> storageOptions) : base(closeAction)
    {
        _remoteInfo = remoteInfo;
        _deploymentManager = deploymentManager;
        _validator = validator;
        var root = storageOptions.Value.ProductsRootPath;
        SelectedPath = string.IsNullOrWhiteSpace(root)
            ? string.Empty
            : Path.GetFullPath(Path.Combine(Environment.ExpandEnvironmentVariables(root.Replace('/', Path.DirectorySeparatorChar)), remoteInfo.Name));
    }

    public override string Title => string.Format(StringRes.ProductDeploymentDialogTitle, _remoteInfo.Name);

    protected override string PickerTitle => StringRes.ProductDeploymentFolderPickerTitle;

    /// <summary>
    /// Checks the folder, then queues the download and closes.
    /// </summary>
    [RelayCommand]
    private void Confirm()
    {
        var result = _validator.Validate(SelectedPath);
        ErrorMessage = ErrorMessageMapper.GetErrorMessage(result);
        if (ErrorMessage != null)
        {
            return;
        }

        _deploymentManager.Enqueue(SelectedPath, _remoteInfo);
        Close();
    }
}

public sealed partial class ProductInstallationResolveDialogViewModel(
    ProductRemoteInfo remoteInfo,
    Action closeAction,
    IProductInstaller installer) : FolderDialogViewModel(closeAction)
{
    public override string Title => string.Format(StringRes.ProductInstallationResolveDialogTitle, remoteInfo.Name);

    protected override string PickerTitle => StringRes.ProductInstallationResolveFolderPickerTitle;

    /// <summary>
    /// Records the folder as the installed product, or says why it is not.
    /// </summary>
    [RelayCommand]
    private async Task Choose()
    {
        var result = await installer.ResolveAsync(SelectedPath, remoteInfo.Code);
        ErrorMessage = ErrorMessageMapper.GetErrorMessage(result);
        if (ErrorMessage == null)
        {
            Close();
        }
    }
}
