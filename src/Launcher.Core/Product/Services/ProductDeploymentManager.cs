/*
 * Queues product downloads and installs and runs them one at a time on a background loop. Enqueue
 * adds a handle, and the first enqueue while Idle sets Status to Running and starts RunLoop.
 * RunLoop repeatedly takes the head of the queue, downloads its package, then installs or updates
 * it, and finally removes and disposes the handle. Queue and status changes go through _lock.
 * ActiveHandle follows the queue head, InQueueCount follows its size, and DeploymentFinished emits
 * each handle the loop has run.
 */
using DynamicData;
using Launcher.Core.Product.Models;
using Microsoft.Extensions.Logging;
using Reactive.Bindings;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;

namespace Launcher.Core.Product.Services;

public sealed class ProductDeploymentManager : IDisposable
{
	public enum StatusType
	{
		Idle,
		Running
	}

	/// <summary>
	/// Idle means no loop is running, and the next Enqueue must start one.
	/// </summary>
	private readonly ReactivePropertySlim<StatusType> _status = new ReactivePropertySlim<StatusType>(StatusType.Idle);

	private readonly IProductDownloader _downloader;

	private readonly IProductInstaller _installer;

	private readonly ILogger<ProductDeploymentManager> _logger;

	/// <summary>
	/// The head of this list is the handle being run. It stays in the list until RunHandle's
	/// finally removes it, so it counts toward InQueueCount.
	/// </summary>
	private readonly SourceList<ProductDeploymentHandle> _queueSource = new SourceList<ProductDeploymentHandle>();

	private readonly Subject<ProductDeploymentHandle> _deploymentFinished = new Subject<ProductDeploymentHandle>();

	private readonly object _lock = new object();

	private readonly CompositeDisposable _disposables = new CompositeDisposable();

	public IReadOnlyReactiveProperty<ProductDeploymentHandle?> ActiveHandle { get; }

	public IReadOnlyReactiveProperty<int> InQueueCount { get; }

	public IReadOnlyReactiveProperty<StatusType> Status => _status;

	public IObservable<IChangeSet<ProductDeploymentHandle>> QueueChanged => _queueSource.Connect();

	public IObservable<ProductDeploymentHandle> DeploymentFinished => _deploymentFinished;

	public ProductDeploymentManager(IProductDownloader downloader, IProductInstaller installer, ILogger<ProductDeploymentManager> logger)
	{
		_downloader = downloader;
		_installer = installer;
		_logger = logger;
		_status.DisposeWith(_disposables);
		_queueSource.DisposeWith(_disposables);
		_deploymentFinished.DisposeWith(_disposables);
		InQueueCount = _queueSource.CountChanged.ToReadOnlyReactivePropertySlim(0).DisposeWith(_disposables);
		// Gives the first queued handle after each change, or null when the queue is empty.
		// Synchronize on _lock serializes these callbacks with the locked queue updates.
		ActiveHandle = _queueSource.Connect().Synchronize(_lock).QueryWhenChanged((IReadOnlyCollection<ProductDeploymentHandle> c) => c.FirstOrDefault()).ToReadOnlyReactivePropertySlim<ProductDeploymentHandle?>(null).DisposeWith(_disposables);
	}

	public void Dispose()
	{
		// Disposes every queued handle, including one the loop is running, then releases the
		// subjects and properties outside the lock.
		lock (_lock)
		{
			foreach (ProductDeploymentHandle item in _queueSource.Items)
			{
				item.Dispose();
			}
			_queueSource.Clear();
		}
		_disposables.Dispose();
	}

	public ProductDeploymentHandle Enqueue(string destinationPath, ProductRemoteInfo remoteInfo, CancellationToken cancellationToken = default(CancellationToken))
	{
		ProductDeploymentHandle handle = new ProductDeploymentHandle(destinationPath, remoteInfo, cancellationToken);
		EnqueueInternal(handle);
		return handle;
	}

	public ProductDeploymentHandle Enqueue(ProductInstallationManifest manifest, ProductRemoteInfo remoteInfo, CancellationToken cancellationToken = default(CancellationToken))
	{
		ProductDeploymentHandle handle = new ProductDeploymentHandle(manifest, remoteInfo, cancellationToken);
		EnqueueInternal(handle);
		return handle;
	}

	/// <summary>
	/// Matches on RemoteInfo.Code and takes the first hit. It returns false when no queued handle
	/// has that code. It can also remove the running handle; the loop's later
	/// RemoveAndDisposeHandle then finds it gone and does not dispose it again.
	/// </summary>
	public bool Cancel(string productCode)
	{
		ProductDeploymentHandle? item;
		lock (_lock)
		{
			item = _queueSource.Items.FirstOrDefault((ProductDeploymentHandle h) => h.RemoteInfo.Code == productCode);
		}
		if (item == null)
		{
			return false;
		}
		RemoveAndDisposeHandle(item);
		return true;
	}

	/// <summary>
	/// Empties the whole queue, including a running handle, whose own later removal then does
	/// nothing.
	/// </summary>
	public void CancelAll()
	{
		lock (_lock)
		{
			foreach (ProductDeploymentHandle item in _queueSource.Items)
			{
				item.Dispose();
			}
			_queueSource.Clear();
		}
	}

	private void EnqueueInternal(ProductDeploymentHandle handle)
	{
		lock (_lock)
		{
			_queueSource.Add(handle);
			// A loop already running will reach this handle in queue order.
			if (_status.Value != StatusType.Idle)
			{
				return;
			}
			_status.Value = StatusType.Running;
			// RunLoop is started without awaiting. It runs on this thread up to its first
			// incomplete await while the lock is still held, which works because Monitor locks are
			// reentrant.
			RunLoop();
		}
		_logger.LogInformation("Deployment enqueued: {Code}", handle.RemoteInfo.Code);
	}

	private async Task RunLoop()
	{
		try
		{
			_logger.LogInformation("Started loop");
			ProductDeploymentHandle? handle;
			while (true)
			{
				// The empty check and the switch to Idle share one lock. Otherwise an Enqueue
				// between them would see Running, skip starting a loop, and leave its handle
				// unrun.
				lock (_lock)
				{
					handle = _queueSource.Items.FirstOrDefault();
					if (handle == null)
					{
						_status.Value = StatusType.Idle;
					}
				}
				if (handle == null)
				{
					break;
				}
				// Awaited, so only one handle is worked on at a time.
				await RunHandle(handle);
			}
		}
		catch (Exception exception)
		{
			_logger.LogCritical(exception, "Run tasks error");
			lock (_lock)
			{
				// Resetting to Idle lets the next Enqueue start a fresh loop for any handles still
				// queued.
				_status.Value = StatusType.Idle;
			}
		}
		finally
		{
			_logger.LogInformation("Finished loop");
		}
	}

	private async Task RunHandle(ProductDeploymentHandle handle)
	{
		try
		{
			_logger.LogInformation("Deployment started: code={Code}, version={Version}", handle.RemoteInfo.Code, handle.RemoteInfo.LatestVersion);
			string? packagePath = await _downloader.DownloadPackageAsync(handle.Download, handle.RemoteInfo, handle.CancellationToken);
			// With no package, the handle ends without installing, but the finally block still
			// reports and removes it.
			if (packagePath == null)
			{
				return;
			}
			bool result;
			// An update uses the handle's manifest, while a fresh install uses its destination
			// path and product code.
			if (handle.IsUpdate)
			{
				result = await _installer.UpdateAsync(handle.Installation, handle.Manifest, packagePath, handle.CancellationToken);
			}
			else
			{
				result = await _installer.InstallAsync(handle.Installation, handle.DestinationPath, packagePath, handle.RemoteInfo.Code, handle.CancellationToken);
			}
			if (result)
			{
				// The downloaded package is kept unless the install or update reported success.
				_downloader.DeletePackage(handle.RemoteInfo);
			}
		}
		catch (OperationCanceledException)
		{
			_logger.LogDebug("Task cancelled: code={Code}, destPath={DestPath}", handle.RemoteInfo.Code, handle.DestinationPath);
			handle.Cancel();
		}
		catch (Exception ex)
		{
			_logger.LogCritical(ex, "Run task exception: code={Code}, destPath={DestPath}", handle.RemoteInfo.Code, handle.DestinationPath);
			// The failure is charged to the installation stage if the download had already
			// succeeded, otherwise to the download.
			if (handle.Download.Status.Value == ProductDownloadStatus.Succeeded)
			{
				handle.Installation.Failed(ProductInstallationStatus.UnknownException, ex.Message);
			}
			else
			{
				handle.Download.Failed(ProductDownloadStatus.UnknownException, ex.Message);
			}
		}
		finally
		{
			_logger.LogInformation("Deployment finished: code={Code}, version={Version}, downloadStatus={DownloadStatus}, installationStatus={InstallationStatus}", handle.RemoteInfo.Code, handle.RemoteInfo.LatestVersion, handle.Download.Status.Value, handle.Installation.Status.Value);
			// Emitted before removal, so subscribers get the handle while it is still undisposed
			// and still the ActiveHandle.
			_deploymentFinished.OnNext(handle);
			RemoveAndDisposeHandle(handle);
		}
	}

	private void RemoveAndDisposeHandle(ProductDeploymentHandle handle)
	{
		bool removed;
		lock (_lock)
		{
			// removed is false when Cancel or CancelAll already took the handle out, so it is
			// disposed only once.
			removed = _queueSource.Remove(handle);
		}
		if (removed)
		{
			handle.Dispose();
		}
	}
}
