using Avalonia.Controls;

namespace Launcher.App.Views.Dialogs;

public partial class SupportDialogView : UserControl
{
    public SupportDialogView() => InitializeComponent();
}
