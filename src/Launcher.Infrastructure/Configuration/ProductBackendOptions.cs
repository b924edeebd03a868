/*
 * Download tuning from the "ProductBackend" section: rate limit, chunk count, parallelism and
 * checksum verification.
 */
namespace Launcher.Infrastructure.Configuration;

public sealed class ProductBackendOptions
{
    public const string SECTION_NAME = "ProductBackend";

    public int MaximumBytesPerSecond { get; set; } = 0;
    /// <summary>
    /// Unlike BackendOptions.Mode, this defaults explicitly to Real.
    /// </summary>
    public BackendMode DownloaderMode { get; set; } = BackendMode.Real;
    public int ChunkCount { get; set; } = 8;
    public bool DownloaderParallel{ get; set; } = true;
    public bool VerifyChecksum { get; set; } = true;
}
