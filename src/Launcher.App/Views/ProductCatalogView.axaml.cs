/*
 * Code-behind for the catalog view. It loads its markup, and when a pointer press lands outside
 * every product card it clears the selection through the catalog view model's command, but only if
 * that command can run.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Launcher.App.ViewModels;

namespace Launcher.App.Views;

public partial class ProductCatalogView : UserControl
{
    public ProductCatalogView()
    {
        InitializeComponent();
    }

    // Clears the selected card when the pointer is pressed on the catalog
    // outside of any card.
    private void OnBackgroundPressed(object? sender, PointerPressedEventArgs e)
    {
        // A press whose source is inside a card, at any depth, is left to the card, so that card
        // stays selected.
        if (e.Source is Visual source && source.FindAncestorOfType<ProductCardView>() is not null)
        {
            return;
        }

        if (DataContext is not ProductCatalogViewModel viewModel)
        {
            return;
        }

        if (!viewModel.ClearSelectedCardCommand.CanExecute(null))
        {
            return;
        }

        viewModel.ClearSelectedCardCommand.Execute(null);
    }
}
