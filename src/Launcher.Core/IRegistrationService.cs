/*
 * Contract with a single parameterless, synchronous registration operation.
 */
namespace Launcher.Core;

public interface IRegistrationService
{
    void Register();
}
