/*
 * Avalonia user control that only loads its content from the paired markup.
 */
using Avalonia;
using Avalonia.Controls;

namespace Launcher.App.Views
{
    public partial class ProductCatalogPlaceholderView : UserControl
    {
        public ProductCatalogPlaceholderView()
        {
            // Without this call, nothing defined in the markup would be shown.
            InitializeComponent();
        }
    }
}
