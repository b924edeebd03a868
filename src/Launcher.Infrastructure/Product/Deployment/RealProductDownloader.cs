/*
 * Downloads a product package zip to a versioned path under the downloads root, reports progress
 * into the caller's download handle and optionally verifies its checksum. A semaphore lets only
 * one download run at a time, because all downloads share one download service whose events are
 * hooked per attempt. The library's completion event is turned into an awaitable task. Any failure
 * is mapped to a handle status, and some cases also delete the partial or final package. Pause and
 * Resume act on the shared service, so they affect whichever download is active.
 */
using System.ComponentModel;
using System.Net;
using Downloader;
using Launcher.Core;
using Launcher.Core.Net;
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Services;
using Launcher.Infrastructure.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Path = System.IO.Path;
using DownloadProgressChangedEventArgs = Downloader.DownloadProgressChangedEventArgs;

namespace Launcher.Infrastructure.Product.Deployment;

public sealed partial class RealProductDownloader : IProductDownloader
{
	public RealProductDownloader(
		IDownloadService downloadService,
		IOptions<ProductStorageOptions> storageOptions,
		IOptions<ProductBackendOptions> backendOptions,
		IProductPackageVerifier verifier,
		DownloadConfiguration downloadConfiguration,
		ILogger<RealProductDownloader> logger)
	{
		_downloadService = downloadService;
		_storageOptions = storageOptions.Value;
		_backendOptions = backendOptions.Value;
		_verifier = verifier;
		_downloadConfiguration = downloadConfiguration;
		_logger = logger;
	}

	public async Task<string?> DownloadPackageAsync(ProductDownloadHandle handle, ProductRemoteInfo remoteInfo,
		CancellationToken cancellationToken = default)
	{
		// Only single download at the same time
		await _semaphore.WaitAsync(cancellationToken);

		string? packagePath;
		try
		{
			_logger.LogInformation("Downloading started: code={Code}, version={Version}", remoteInfo.Code, remoteInfo.LatestVersion);

			packagePath = GetFinalPackagePath(remoteInfo);
			// A false result means the failure was already mapped onto the handle, so null is
			// returned without further status changes.
			if (!await DoDownloadAsync(handle, remoteInfo, packagePath, cancellationToken))
				return null;

			// A failed checksum removes the package, so no unverified file stays at the final
			// path.
			if (_backendOptions.VerifyChecksum && !await _verifier.Verify(handle, packagePath, remoteInfo, cancellationToken))
			{
				DeletePackage(remoteInfo);
				return null;
			}

			handle.Succeeded(packagePath);
		}
		finally
		{
			_semaphore.Release();

			// Logged after release, so the status shows whatever the handle holds, including a
			// failure set in DoDownloadAsync.
			_logger.LogInformation("Downloading finished: code={Code}, version={Version}, status={Status}", remoteInfo.Code, remoteInfo.LatestVersion, handle.Status.Value);
		}

		return packagePath;
	}

	public bool DeletePackage(ProductRemoteInfo remoteInfo)
		=> DeleteFinalPackage(remoteInfo) | DeleteDownloadingPackage(remoteInfo);

	public void Pause() => _downloadService.Pause();
	public void Resume() => _downloadService.Resume();

	private async Task<bool> DoDownloadAsync(ProductDownloadHandle handle, ProductRemoteInfo remoteInfo, string packagePath, CancellationToken cancellationToken)
	{
		try
		{
			handle.Status.Value = ProductDownloadStatus.Downloading;
			await DoDownloadAttemptAsync(handle, remoteInfo.DownloadUrl, packagePath, cancellationToken);
			return true;
		}
		catch (Exception ex)
		{
			HandleDownloadException(ex, handle, remoteInfo);
			return false;
		}
	}

	private async Task DoDownloadAttemptAsync(ProductDownloadHandle handle, string downloadUrl, string packagePath, CancellationToken cancellationToken)
	{
		// RunContinuationsAsynchronously keeps the awaiting code from running inline on the
		// download library's event thread.
		var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

		try
		{
			_downloadService.DownloadProgressChanged += OnDownloadProgress;
			_downloadService.DownloadFileCompleted += OnDownloadCompleted;

			// The returned task is discarded; completion, errors and cancellation arrive through
			// DownloadFileCompleted or through the token registration below.
			_ = _downloadService.DownloadFileTaskAsync(downloadUrl, packagePath, cancellationToken);
			// The registration completes the task as cancelled as soon as the token fires, without
			// waiting for the library to report it.
			await using var registration = cancellationToken.Register(() => tcs.TrySetCanceled(cancellationToken));

			await tcs.Task;
		}
		finally
		{
			// Handlers are removed in every case, so a later download on the shared service does
			// not update this handle.
			_downloadService.DownloadProgressChanged -= OnDownloadProgress;
			_downloadService.DownloadFileCompleted -= OnDownloadCompleted;
		}

		// local funcs

		void OnDownloadProgress(object? sender, DownloadProgressChangedEventArgs args)
		{
			handle.TotalBytes.Value = args.TotalBytesToReceive;
			handle.ReceivedBytes.Value = args.ReceivedBytesSize;
			handle.BytesPerSecond.Value = args.AverageBytesPerSecondSpeed;
			// Rounding to one decimal and then casting truncates. For example, 42.96 becomes 43.0
			// and then 43, while 42.94 becomes 42.9 and then 42.
			handle.Percent.Value = (int)Math.Round(args.ProgressPercentage, 1);
		}

		void OnDownloadCompleted(object? sender, AsyncCompletedEventArgs e)
		{
			// Error is checked before Cancelled, so a failure reported together with cancellation
			// surfaces as an exception.
			if (e.Error is not null)
			{
				tcs.TrySetException(e.Error);
				return;
			}

			if (e.Cancelled)
			{
				tcs.TrySetCanceled();
				return;
			}

			tcs.TrySetResult(true);
		}
	}

	private string GetDownloadsRootPath()
		=> Environment.ExpandEnvironmentVariables(_storageOptions.DownloadsRootPath.Replace('/', Path.DirectorySeparatorChar));

	private string GetFinalPackagePath(ProductRemoteInfo remoteInfo)
		=> Path.Combine(GetDownloadsRootPath(), $"{remoteInfo.Code}-{remoteInfo.LatestVersion}.zip");

	private bool DeleteDownloadingPackage(ProductRemoteInfo remoteInfo)
	{
		// The in-progress file is the final path followed by the library's configured download
		// extension, so both names derive from the same code and version.
		var path = GetFinalPackagePath(remoteInfo) + _downloadConfiguration.DownloadFileExtension;
		if (!File.Exists(path))
			return false;

		File.Delete(path);
		return true;
	}

	private bool DeleteFinalPackage(ProductRemoteInfo remoteInfo)
	{
		var path = GetFinalPackagePath(remoteInfo);
		if (!File.Exists(path))
			return false;

		File.Delete(path);
		return true;
	}

	private void HandleDownloadException(Exception ex, ProductDownloadHandle handle, ProductRemoteInfo remoteInfo)
	{
		// network
		if (NetErrorHandler.TryHandle(ex, _logger, out var netError))
		{
			handle.Failed(netError);
			return;
		}

		switch (ex)
		{
			case OperationCanceledException:
				_logger.LogDebug("Download cancelled");
				handle.Cancelled();
				return;

			case HttpRequestException httpEx:
				if (httpEx.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
				{
					// A 416 reply means the requested byte range does not fit the remote file, so
					// both local files are deleted before failing.
					DeletePackage(remoteInfo);
					handle.Failed(ProductDownloadStatus.HttpRangeNotSatisfiable);
					return;
				}

				handle.Failed(ProductDownloadStatus.NetError, ex.Message);
				return;

			case UnauthorizedAccessException:
				// 0x80070005 error: "Access is denied"
				if (ex.HResult is WindowsErrorCodes.ACCESS_DENIED)
				{
					_logger.LogDebug(ex, "Access denied on downloading");
					handle.Failed(ProductDownloadStatus.IOAccessDenied);
					return;
				}

				_logger.LogCritical(ex, "Unknown download access exception");
				handle.Failed(ProductDownloadStatus.IOAccessDenied, ex.Message);
				return;

			case IOException:
				switch (ex.HResult)
				{
					// 0x80070020 error: "Sharing or lock violation on downloading"
					// 0x80070021 error: "Lock violation on downloading"
					case WindowsErrorCodes.SHARING_VIOLATION or WindowsErrorCodes.LOCK_VIOLATION:
						_logger.LogDebug(ex, "Sharing or lock violation on downloading");
						handle.Failed(ProductDownloadStatus.IOSharingOrLockViolation);
						return;

					// 0x80070070 error: "There is not enough space on the disk" => disk is full
					// 0x80070027 error: "The disk is full" => disk is full
					case WindowsErrorCodes.DISK_FULL or WindowsErrorCodes.HANDLE_DISK_FULL:
						_logger.LogDebug(ex, "Disk is full on downloading");
						handle.Failed(ProductDownloadStatus.DiskFull);
						return;
				}

				_logger.LogCritical(ex, "Unknown IO download exception");
				// Other IO errors are reported as NetError with the message, and the files are
				// kept.
				handle.Failed(ProductDownloadStatus.NetError, ex.Message);
				return;

			default:
				_logger.LogCritical(ex, "Unknown download exception");
				// Apart from the 416 case, only unrecognised exceptions discard the downloaded
				// files; the other handled cases keep them.
				DeletePackage(remoteInfo);
				handle.Failed(ProductDownloadStatus.NetError, ex.Message);
				return;
		}
	}

	private readonly IDownloadService _downloadService;
	private readonly ProductStorageOptions _storageOptions;
	private readonly ProductBackendOptions _backendOptions;
	private readonly IProductPackageVerifier _verifier;
	private readonly DownloadConfiguration _downloadConfiguration;
	private readonly ILogger<RealProductDownloader> _logger;
	/// <summary>
	/// An initial and maximum count of one makes it a mutex across async callers.
	/// </summary>
	private readonly SemaphoreSlim _semaphore = new(1, 1);
}
