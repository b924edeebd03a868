/*
 * Immutable record pairing a self-update mode with the version information it accompanies.
 */
namespace Launcher.Core.SelfUpdate;

public sealed record SelfUpdateDecision(SelfUpdateMode Mode, SelfVersionInfo VersionInfo);
