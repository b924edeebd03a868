using Avalonia.Controls;

namespace Launcher.App.Views;

public partial class ProductCategoriesView : UserControl
{
    public ProductCategoriesView()
    {
        InitializeComponent();
    }
}
