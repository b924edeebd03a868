/*
 * Downloads a product's icon and screenshots into a destination folder, one file after another,
 * through a download service resolved from a fresh scope. LoadImagesAsync attaches a completion
 * handler that rethrows any reported download error and then calls LoadImage for each URL.
 * LoadImage names each file from a fixed base plus the extension of the URL path. The handler is
 * detached in finally, so it is removed even when a download throws.
 */
using System.ComponentModel;
using Downloader;
using Launcher.Core.Product.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Launcher.Infrastructure.Product.Asset;

public class RealProductAssetDownloader : IProductAssetDownloader
{
    private readonly IServiceProvider _serviceProvider;
    
    public RealProductAssetDownloader(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public async Task<(string? Icon, IReadOnlyList<string> Screenshots)> LoadImagesAsync(string destPath, string? iconUrl,
        IReadOnlyList<string> screenshotUrls,
        CancellationToken cancellationToken = default)
    {
        using var scope = _serviceProvider.CreateScope();
        var downloadService = scope.ServiceProvider.GetRequiredService<IDownloadService>();
        downloadService.DownloadFileCompleted += OnDownloadFileCompleted;

        try
        {
            var iconPath = await LoadImage(Path.Combine(destPath, "icon"), iconUrl, downloadService, cancellationToken);
            var screenshotPaths = new List<string>();
            for (var i = 0; i < screenshotUrls.Count; i++)
            {
                var screenshotUrl = screenshotUrls[i];
                // Screenshots are named by index, e.g. screenshot_0.png; an entry whose URL is
                // blank or has no extension is left out of the result but still uses its index, so
                // file names can have gaps.
                var screenshotPath = await LoadImage(Path.Combine(destPath, $"screenshot_{i}"), screenshotUrl,
                    downloadService, cancellationToken);
                if (!string.IsNullOrWhiteSpace(screenshotPath))
                {
                    screenshotPaths.Add(screenshotPath);
                }
            }

            return (iconPath, screenshotPaths);
        }
        finally
        {
            downloadService.DownloadFileCompleted -= OnDownloadFileCompleted;
        }
    }

    private async Task<string?> LoadImage(string destPathWithoutExt, string? url, IDownloadService downloadService, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return null;
        }

        var extension = GetFileExtension(url);
        if (string.IsNullOrWhiteSpace(extension))
        {
            return null;
        }

        var destPath = destPathWithoutExt + extension;
        await downloadService.DownloadFileTaskAsync(url, destPath, cancellationToken);
        return destPath;
    }

    private string GetFileExtension(string url)
    {
        // A relative or malformed URL makes the Uri constructor throw.
        var uri = new Uri(url);
        return Path.GetExtension(uri.AbsolutePath);
    }

    internal static void OnDownloadFileCompleted(object? sender, AsyncCompletedEventArgs e)
    {
        if (e.Error != null)
        {
            throw e.Error;
        }
    }
}
