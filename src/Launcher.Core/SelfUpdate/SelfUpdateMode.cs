/*
 * Self-update urgency levels, from no update to a forced one.
 */
namespace Launcher.Core.SelfUpdate;

public enum SelfUpdateMode
{
    None,
    Soft,
    Force
}
