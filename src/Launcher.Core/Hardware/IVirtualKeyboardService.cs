/*
 * Contract to detect a physical keyboard and show an on-screen one.
 */
namespace Launcher.Core.Hardware;

public interface IVirtualKeyboardService
{
    bool IsPhysicalConnected();
    void ShowVirtual();
}
