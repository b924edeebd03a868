/*
 * Stands in for network status: the connection flag starts true and never changes, and CheckAsync
 * reports true without making any network call.
 */
using Launcher.Core.Net;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Launcher.Infrastructure.Net;

public sealed class MockNetStatusService : INetStatusService
{
	private readonly ReactivePropertySlim<bool> _isConnected = new(true);
	

	public IReadOnlyReactiveProperty<bool> IsConnected => _isConnected;

	public void Dispose()
	{
		_isConnected.Dispose();
	}

	public Task<bool> CheckAsync(CancellationToken cancellationToken = default)
	{
		return Task.FromResult(true);
	}
}
