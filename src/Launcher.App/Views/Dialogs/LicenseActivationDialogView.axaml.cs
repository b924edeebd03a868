using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Launcher.App.Views.Dialogs;

/// <summary>
/// View for license activation dialog window.
/// </summary>
public class LicenseActivationDialogView : UserControl

{
    /// <summary>
    /// Initializes a new instance of the <see cref="LicenseActivationDialogView"/> class.
    /// </summary>
    public LicenseActivationDialogView()
    {
        this.InitializeComponent();
    }

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.16.0")]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
