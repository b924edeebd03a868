/*
 * Holds a public key as XML text from the "License" section; null when unset.
 */
namespace Launcher.Infrastructure.Configuration;

public sealed class LicenseOptions
{
    public const string SECTION_NAME = "License";

    public string? PublicKeyXml { get; set; }
}
