/*
 * Code-behind for a dialog view that hands a folder-browse click to its view model, supplying the
 * storage provider of the window hosting the control.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

using Launcher.App.ViewModels.Dialogs;


namespace Launcher.App.Views.Dialogs;

public partial class ProductInstallationResolveDialogView : UserControl {
    public ProductInstallationResolveDialogView() { InitializeComponent(); }

    private async void BrowseFolderAsync(object? sender, RoutedEventArgs e) {
        if (this.DataContext is not ProductInstallationResolveDialogViewModel vm) return;
        // The storage provider comes from the hosting top level, which is null while the control
        // is detached, so the browse is skipped then.
        TopLevel? top = TopLevel.GetTopLevel(this);
        if (top is null) return;
        await vm.BrowseFolderAsync(top.StorageProvider);
    }
}
