/*
 * Avalonia user control whose constructor only loads its markup-defined content.
 */
using Avalonia.Controls;

namespace Launcher.App.Views;

public partial class ProductFiltersView : UserControl {
  public ProductFiltersView() {
    // Without this call, the controls declared in markup never appear.
    InitializeComponent();
  }
}
