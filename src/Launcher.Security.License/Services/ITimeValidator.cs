namespace Launcher.Security.License.Services;

/// <summary>
/// Interface for validating time consistency to prevent trial extension via time manipulation
/// </summary>
public interface ITimeValidator
{
    /// <summary>
    /// Validates that current time is not manipulated (trying to extend trial by changing system time)
    /// </summary>
    bool Validate();
}
