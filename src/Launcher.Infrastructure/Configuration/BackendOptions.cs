/*
 * Settings bound from the "Backend" section; Mode is left unset, so it defaults to Mock, the
 * enum's first value.
 */
namespace Launcher.Infrastructure.Configuration;

public sealed class BackendOptions
{
    public const string SECTION_NAME = "Backend";

    public string BaseUrl { get; set; } = "https://localhost:5001/";
    public int Timeout { get; set; } = 10_000;
    public BackendMode Mode { get; set; }
}
