/*
 * Avalonia user control that loads its matching XAML markup when it is constructed.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Launcher.App.Views;

public class ProductCardView : UserControl
{
    public ProductCardView()
    {
        InitializeComponent();
    }
    
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
            AvaloniaXamlLoader.Load(this);
    }
}
