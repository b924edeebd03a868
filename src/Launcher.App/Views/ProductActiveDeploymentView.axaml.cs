using Avalonia.Controls;

namespace Launcher.App.Views;

/// <summary>
/// Represents a user control that displays progress, speed, and other details
/// related to the active deployment of a product.
/// </summary>
/// <remarks>
/// This view is specifically designed to visualize the state of an ongoing deployment
/// for a product. It includes a progress indicator, downloaded and total bytes, download speed,
/// and estimated time remaining, formatted for user readability.
/// </remarks>
public partial class ProductActiveDeploymentView : UserControl
{
    public ProductActiveDeploymentView()
    {
        // Loads the XAML layout, whose compiled bindings expect a ProductActiveDeploymentViewModel
        // as DataContext, which this constructor never sets.
        InitializeComponent();
    }
}
