/*
 * Avalonia user control code-behind whose constructor only loads the layout defined in its paired
 * markup.
 */
using Avalonia.Controls;

namespace Launcher.App.Views.Dialogs;

public partial class ErrorDialogView : UserControl
{
    public ErrorDialogView() => InitializeComponent();
}
