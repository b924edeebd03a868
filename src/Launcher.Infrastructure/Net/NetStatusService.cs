/*
 * Tracks internet reachability by sending an HTTP HEAD request to a fixed external address and
 * publishing the outcome through IsConnected. The constructor wires an Rx pipeline that runs one
 * check right away and another after each network address change. The check is throttled, so a
 * burst of changes yields one check. Every check, whether from the pipeline or an outside caller,
 * writes the shared flag and logs it. Dispose tears down the subscription and the property
 * together.
 */
using System.Net.NetworkInformation;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using Launcher.Core.Net;
using Microsoft.Extensions.Logging;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Launcher.Infrastructure.Net;

public sealed class NetStatusService : INetStatusService
{
	public IReadOnlyReactiveProperty<bool> IsConnected => _isConnected;

	public NetStatusService(HttpClient httpClient, ILogger<NetStatusService> logger)
	{
		_httpClient = httpClient;
		_logger = logger;

		_isConnected.DisposeWith(_disposables);

		// network changed -> wait 0.5 second immediately after network status changed event.
		// Here we need initial value, so we start observe AFTER subscription
		Observable.FromEventPattern<NetworkAddressChangedEventHandler, EventArgs>(
				h => NetworkChange.NetworkAddressChanged += h,
				h => NetworkChange.NetworkAddressChanged -= h)
			.Select(_ => Unit.Default)
			.Throttle(TimeSpan.FromMilliseconds(500))
			.StartWith(new[] { Unit.Default })
			.Select(_ => Observable.FromAsync(CheckAsync))
			.Switch()
			.Subscribe()
			.DisposeWith(_disposables);
	}

	public void Dispose()
	{
		_disposables.Dispose();
	}

	public async Task<bool> CheckAsync(CancellationToken cancellationToken = default)
	{
		bool result;
		try
		{
			var request = new HttpRequestMessage(HttpMethod.Head, "http://gstatic.com");
			using var response = await _httpClient.SendAsync(request, cancellationToken);

			result = response.IsSuccessStatusCode;
		}
		catch
		{
			// Any exception from the request, such as a DNS failure or timeout, is reported as not
			// connected instead of propagating.
			result = false;
		}

		_isConnected.Value = result;
		_logger.LogInformation("Net connection status: {result}", result);
		return result;
	}

	private readonly ReactivePropertySlim<bool> _isConnected = new(false);
	private readonly HttpClient _httpClient;
	private readonly CompositeDisposable _disposables = [];
	private readonly ILogger<NetStatusService> _logger;
}
