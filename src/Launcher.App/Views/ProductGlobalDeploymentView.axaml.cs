/*
 * Avalonia code-behind whose constructor only loads the control's XAML-defined layout.
 */
using Avalonia.Controls;

namespace Launcher.App.Views;

public partial class ProductGlobalDeploymentView : UserControl
{
    public ProductGlobalDeploymentView()
    {
        InitializeComponent();
    }
}
