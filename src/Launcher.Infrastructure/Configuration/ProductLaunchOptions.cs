/*
 * Holds the handshake timeout, in milliseconds, from the "ProductLaunch" section.
 */
namespace Launcher.Infrastructure.Configuration;

public class ProductLaunchOptions
{
    public const string SECTION_NAME = "ProductLaunch";
    public int HandshakeTimeoutMs { get; set; } = 10000;
}
