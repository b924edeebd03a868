/*
 * A message handler that stamps each outgoing request with a Device-Id header from the injected
 * provider before passing it down the pipeline.
 */
using System.Net.Http;
using Launcher.Core.Device;

namespace Launcher.Infrastructure.Device;

public sealed class DeviceIdHeaderHandler : DelegatingHandler
{
    private readonly IDeviceIdProvider _deviceIdProvider;

    public DeviceIdHeaderHandler(IDeviceIdProvider deviceIdProvider)
    {
        _deviceIdProvider = deviceIdProvider;
    }

    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        string deviceId = _deviceIdProvider.Get();

        // Removing first leaves exactly one value, because Add would otherwise append a second
        // value to a header the request already carries.
        request.Headers.Remove("Device-Id");
        request.Headers.Add("Device-Id", deviceId);

        return await base.SendAsync(request, cancellationToken);
    }
}
