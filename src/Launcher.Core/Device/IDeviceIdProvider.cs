/*
 * Contract for getting a device identifier as a string.
 */
namespace Launcher.Core.Device;

public interface IDeviceIdProvider
{
    string Get();
}
