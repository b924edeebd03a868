using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Launcher.App.ViewModels.Dialogs;

/// <summary>
/// A dialog in the window's overlay: its title, and whether the user may close it.
/// </summary>
public abstract partial class DialogViewModel(Action closeAction) : ObservableObject
{
    public virtual string? Title => null;

    public virtual bool CanClose => true;

    [RelayCommand]
    protected void Close() => closeAction();
}
