/*
 * Runs registration once when the host starts and does nothing on stop. Any exception from
 * registration is logged and swallowed, so a failure does not stop the host from starting.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Launcher.Core.Registration;

public class RegistrationWorker : IHostedService
{
	private readonly IRegistrationService _registrationService;
	private readonly ILogger<RegistrationWorker> _logger;

	public RegistrationWorker(IRegistrationService registrationService, ILogger<RegistrationWorker> logger)
	{
		_registrationService = registrationService;
		_logger = logger;
	}

	Task IHostedService.StartAsync(CancellationToken cancellationToken)
	{
		try
		{
			_logger.LogInformation("Starting registration");
			// Runs synchronously, so startup waits for it.
			_registrationService.Register();
		}
		catch (Exception ex)
		{
			_logger.LogCritical(ex, "Exception on registration");
		}
		return Task.CompletedTask;
	}

	Task IHostedService.StopAsync(CancellationToken cancellationToken)
	{
		return Task.CompletedTask;
	}
}
