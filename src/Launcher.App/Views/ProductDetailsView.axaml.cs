/*
 * Avalonia user control whose constructor builds its visual tree from the paired markup file.
 */
using Avalonia.Controls;
using Markdown.Avalonia;

namespace Launcher.App.Views;

public partial class ProductDetailsView : UserControl
{
    public ProductDetailsView()
    {
        this.InitializeComponent();
    }
}
