using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Launcher.App.Dialog.Messages;

namespace Launcher.App.ViewModels;

public sealed partial class MenuBarViewModel : ObservableObject
{
    [RelayCommand]
    private static void OpenAbout() => WeakReferenceMessenger.Default.Send(new OpenAboutDialogMessage());

    [RelayCommand]
    private static void OpenSupport() => WeakReferenceMessenger.Default.Send(new OpenSupportDialogMessage());
}
