/*
 * Code-behind for the main window that turns the custom menu bar into a title bar that moves,
 * maximizes, minimizes and closes the window. Mouse drags are handed to the platform's own window
 * move. Touch and other non-mouse pointers are tracked by hand: the press sets the pointer id and
 * start positions, each move reads them, and the release clears them. The normal size is saved
 * before maximizing so it can be restored afterwards. A press on the dialog overlay closes the
 * open dialog when that dialog allows it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System;
using Launcher.App.ViewModels;

namespace Launcher.App.Views;

public partial class MainWindow : Window
{
    private double _normalWidth;
    private double _normalHeight;
    /// <summary>
    /// Id of the one non-mouse pointer currently moving the window, or null when no such drag is
    /// active; a second finger is ignored until the first is released.
    /// </summary>
    private int? _draggingTouchPointerId;
    private PixelPoint _startWindowPosition;
    private Point _startTouchPosition;

    public MainWindow()
    {
        InitializeComponent();
        _normalWidth = Width;
        _normalHeight = Height;

        MenuBar.PointerPressed += OnMenuBarPointerPressed;
        MenuBar.PointerMoved += OnMenuBarPointerMoved;
        MenuBar.PointerReleased += OnMenuBarPointerReleased;
        MenuBar.MinimizeButton.Click += OnMenuBarMinimizeClicked;
        MenuBar.MaximizeButton.Click += OnMenuBarMaximizeClicked;
        MenuBar.CloseButton.Click += OnMenuBarCloseClicked;
    }

    private void OnMenuBarPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // A double-click or double-tap toggles maximize and starts no drag.
        if (e.ClickCount == 2)
        {
            ToggleNormalAndMaximized();
        }
        // Mouse dragging, start immediate, since touch screens are a lot less accurate with tapping vs dragging
        else if (e.Pointer.Type == PointerType.Mouse)
        {
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                BeginMoveDrag(e);
            }
        }
        // Touch dragging, capture the pointer and move the window along with it
        else
        {
            if (_draggingTouchPointerId != null)
            {
                return;
            }

            _draggingTouchPointerId = e.Pointer.Id;
            _startWindowPosition = Position;
            // Adding the window position to the window-relative point gives a point that stays put
            // while the window moves under the finger, so later deltas are not thrown off by the
            // movement they cause.
            _startTouchPosition = e.GetPosition(this) + new Point(Position.X, Position.Y);
            // Capture keeps move and release events coming to the menu bar even after the finger
            // leaves it.
            e.Pointer.Capture(MenuBar);
        }
    }

    private void OnMenuBarPointerMoved(object? sender, PointerEventArgs e)
    {
        // Null never equals a pointer id, so this returns whenever no touch drag is active.
        if (e.Pointer.Id != _draggingTouchPointerId)
        {
            return;
        }

        var touchPosition = e.GetPosition(this) + new Point(Position.X, Position.Y);
        // For example, a start at 100 and a current point at 130.7 give deltaX 30 after
        // truncation, moving a window that started at X 200 to 230.
        var deltaX = (int)(touchPosition.X - _startTouchPosition.X);
        var deltaY = (int)(touchPosition.Y - _startTouchPosition.Y);
        Position = new PixelPoint(
            _startWindowPosition.X + deltaX,
            _startWindowPosition.Y + deltaY
        );
    }

    private void OnMenuBarPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (e.Pointer.Id != _draggingTouchPointerId)
        {
            return;
        }

        _draggingTouchPointerId = null;
        e.Pointer.Capture(null);
    }

    private void OnMenuBarMinimizeClicked(object? sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    private void OnMenuBarMaximizeClicked(object? sender, RoutedEventArgs e)
    {
        ToggleNormalAndMaximized();
    }

    private void OnMenuBarCloseClicked(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    private void OnDialogOverlayPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only presses on the overlay itself count; presses that bubble up from the dialog content
        // have a different source.
        if (e.Source != sender)
        {
            return;
        }

        var model = DataContext as MainViewModel;
        if (model == null)
        {
            return;
        }

        // If we're allowed to close, do so
        var dialog = model.OpenedDialog;
        if (dialog == null)
        {
            return;
        }

        if (dialog.CanClose)
        {
            model.CloseDialog();
        }
    }

    private void ToggleNormalAndMaximized()
    {
        // The size is saved only in Normal state, so the maximized size is never stored as the
        // size to return to.
        if (WindowState == WindowState.Normal)
        {
            _normalWidth = Width;
            _normalHeight = Height;
        }

        // From Minimized, this also switches to Maximized.
        WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;

        // Restore the previous size after leaving maximized mode
        if (WindowState == WindowState.Normal)
        {
            Width = _normalWidth;
            Height = _normalHeight;
        }
    }
}
