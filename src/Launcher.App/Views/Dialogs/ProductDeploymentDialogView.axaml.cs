using Avalonia.Controls;
using Avalonia.Interactivity;
using Launcher.App.ViewModels.Dialogs;

namespace Launcher.App.Views.Dialogs;

public partial class ProductDeploymentDialogView : UserControl
{
    public ProductDeploymentDialogView() => InitializeComponent();

    private async void BrowseFolderAsync(object? sender, RoutedEventArgs e)
    {
        if (DataContext is FolderDialogViewModel viewModel && TopLevel.GetTopLevel(this) is { } topLevel)
        {
            await viewModel.BrowseFolderAsync(topLevel.StorageProvider);
        }
    }
}
