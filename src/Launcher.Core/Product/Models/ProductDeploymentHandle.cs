/*
 * Bundles one product deployment: the destination path, the existing manifest when updating, the
 * remote info, and the download and installation sub-handles, all under one cancellation source
 * linked to the caller's token. Cancel stops that source and tells both sub-handles they were
 * cancelled; Dispose cancels first, then releases the source and both sub-handles.
 */
namespace Launcher.Core.Product.Models;

using System.Threading;

/// <summary>
///     製品の配布処理のハンドルを表します。
/// </summary>
public sealed record ProductDeploymentHandle : IDisposable
{
    public readonly string DestinationPath;

    public readonly ProductInstallationManifest? Manifest;

    public readonly ProductRemoteInfo RemoteInfo;

    // ReSharper disable once InconsistentNaming
    public readonly ProductDownloadHandle Download = new();

    // ReSharper disable once InconsistentNaming
    public readonly ProductInstallationHandle Installation = new();

    private readonly CancellationTokenSource _cts;

    /// <summary>
    ///     配布先のパスを指定して、配布処理のハンドルを作成します。
    /// </summary>
    public ProductDeploymentHandle(
        string destinationPath,
        ProductRemoteInfo remoteInfo,
        CancellationToken cancellationToken)
    {
        DestinationPath = destinationPath;
        RemoteInfo = remoteInfo;
        // Linked source: cancelling the caller's token also cancels this handle, but calling
        // Cancel here leaves the caller's token untouched.
        _cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
    }

    /// <summary>
    ///     既存のインストール情報を使用して、配布処理のハンドルを作成します。
    /// </summary>
    public ProductDeploymentHandle(
        ProductInstallationManifest manifest,
        ProductRemoteInfo remoteInfo,
        CancellationToken cancellationToken) :
        this(manifest.RootPath, remoteInfo, cancellationToken) =>
        Manifest = manifest;

    public CancellationToken CancellationToken => _cts.Token;

    public void Dispose()
    {
        // Cancellation comes before disposing the source, because Cancel on a disposed
        // CancellationTokenSource throws ObjectDisposedException.
        Cancel();
        _cts.Dispose();

        Download.Dispose();
        Installation.Dispose();
    }

    /// <summary>
    /// Only the manifest-based constructor sets Manifest, so a handle built from an existing
    /// installation counts as an update.
    /// </summary>
    public bool IsUpdate => Manifest != null;

    public bool IsSucceeded =>
        Download.Status.Value == ProductDownloadStatus.Succeeded &&
        Installation.Status.Value == ProductInstallationStatus.Succeeded;

    internal void Cancel()
    {
        // Returns early once cancellation was requested, so repeat calls, such as Dispose after an
        // explicit Cancel, do nothing more.
        if (_cts.IsCancellationRequested) return;
        _cts.Cancel();
        Download.Cancelled();
        Installation.Cancelled();
    }
}
