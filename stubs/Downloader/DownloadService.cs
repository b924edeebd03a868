// Stand-in for the Downloader package, which no registry here serves: only the members that
// RealProductDownloader and RealProductAssetDownloader call. It downloads over HTTP with HttpClient
// into "<path><DownloadFileExtension>", in ranged chunks when the server allows it, and renames the
// file when it is whole.
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Http.Headers;

namespace Downloader;

public sealed class DownloadConfiguration
{
    public string DownloadFileExtension { get; set; } = ".download";
    public int ChunkCount { get; set; } = 1;
    public bool ParallelDownload { get; set; }
    public long MaximumBytesPerSecond { get; set; }
}

public sealed class DownloadProgressChangedEventArgs(long total, long received, double averageSpeed) : EventArgs
{
    public long TotalBytesToReceive { get; } = total;
    public long ReceivedBytesSize { get; } = received;
    public double AverageBytesPerSecondSpeed { get; } = averageSpeed;
    public double ProgressPercentage => TotalBytesToReceive > 0 ? 100.0 * ReceivedBytesSize / TotalBytesToReceive : 0;
}

public interface IDownloadService : IDisposable
{
    event EventHandler<DownloadProgressChangedEventArgs>? DownloadProgressChanged;
    event EventHandler<AsyncCompletedEventArgs>? DownloadFileCompleted;
    Task DownloadFileTaskAsync(string address, string fileName, CancellationToken cancellationToken = default);
    void Pause();
    void Resume();
}

public sealed class DownloadService(DownloadConfiguration configuration) : IDownloadService
{
    private readonly HttpClient _client = new();
    private readonly ManualResetEventSlim _running = new(true);
    private long _received;
    private long _total;
    private Stopwatch _watch = new();

    public event EventHandler<DownloadProgressChangedEventArgs>? DownloadProgressChanged;
    public event EventHandler<AsyncCompletedEventArgs>? DownloadFileCompleted;

    public void Pause() => _running.Reset();
    public void Resume() => _running.Set();

    public async Task DownloadFileTaskAsync(string address, string fileName, CancellationToken cancellationToken = default)
    {
        var partPath = fileName + configuration.DownloadFileExtension;
        Exception? error = null;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName))!);
            _received = 0;
            _watch = Stopwatch.StartNew();
            using (var head = await _client.SendAsync(new HttpRequestMessage(HttpMethod.Get, address),
                       HttpCompletionOption.ResponseHeadersRead, cancellationToken))
            {
                head.EnsureSuccessStatusCode();
                _total = head.Content.Headers.ContentLength ?? -1;
                var ranged = head.Headers.AcceptRanges.Contains("bytes") && _total > 0 && configuration.ChunkCount > 1;
                await using (var file = new FileStream(partPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                {
                    if (ranged)
                    {
                        file.SetLength(_total);
                    }
                    else
                    {
                        await using var body = await head.Content.ReadAsStreamAsync(cancellationToken);
                        await CopyAsync(body, file, cancellationToken);
                    }
                }

                if (ranged)
                {
                    await DownloadChunksAsync(address, partPath, cancellationToken);
                }
            }

            File.Move(partPath, fileName, overwrite: true);
        }
        catch (Exception e)
        {
            error = e;
            if (File.Exists(partPath)) File.Delete(partPath);
        }

        var cancelled = error is OperationCanceledException;
        DownloadFileCompleted?.Invoke(this, new AsyncCompletedEventArgs(cancelled ? null : error, cancelled, null));
    }

    private async Task DownloadChunksAsync(string address, string partPath, CancellationToken cancellationToken)
    {
        var size = (_total + configuration.ChunkCount - 1) / configuration.ChunkCount;
        var chunks = Enumerable.Range(0, configuration.ChunkCount)
            .Select(i => (From: i * size, To: Math.Min(_total, (i + 1) * size) - 1))
            .Where(c => c.From <= c.To)
            .ToList();

        async Task Chunk((long From, long To) chunk)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, address) { Headers = { Range = new RangeHeaderValue(chunk.From, chunk.To) } };
            using var response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            response.EnsureSuccessStatusCode();
            await using var body = await response.Content.ReadAsStreamAsync(cancellationToken);
            await using var file = new FileStream(partPath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            file.Position = chunk.From;
            await CopyAsync(body, file, cancellationToken);
        }

        if (configuration.ParallelDownload)
        {
            await Task.WhenAll(chunks.Select(Chunk));
            return;
        }

        foreach (var chunk in chunks)
        {
            await Chunk(chunk);
        }
    }

    private async Task CopyAsync(Stream body, Stream file, CancellationToken cancellationToken)
    {
        var buffer = new byte[81920];
        int read;
        while ((read = await body.ReadAsync(buffer, cancellationToken)) > 0)
        {
            _running.Wait(cancellationToken);
            await file.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
            var received = Interlocked.Add(ref _received, read);
            var seconds = Math.Max(_watch.Elapsed.TotalSeconds, 0.001);
            if (configuration.MaximumBytesPerSecond > 0 && received / seconds > configuration.MaximumBytesPerSecond)
            {
                await Task.Delay(TimeSpan.FromSeconds(received / (double)configuration.MaximumBytesPerSecond - seconds), cancellationToken);
                seconds = Math.Max(_watch.Elapsed.TotalSeconds, 0.001);
            }

            DownloadProgressChanged?.Invoke(this, new DownloadProgressChangedEventArgs(_total, received, received / seconds));
        }
    }

    public void Dispose()
    {
        _client.Dispose();
        _running.Dispose();
    }
}
