/*
 * Decides whether the launcher must, may, or need not update itself. It compares the entry
 * assembly's informational version with the minimum and latest versions from the update API. Any
 * failure, including cancellation and network errors, leaves the decision at None with no version
 * info.
 */
using System.Reflection;
using Launcher.Core.Net;
using Launcher.Shared.Contracts;
using Microsoft.Extensions.Logging;
using Semver;

namespace Launcher.Core.SelfUpdate;

public sealed class SelfUpdateService
{
	private readonly ISelfUpdateApi _updateApi;
	private readonly ILogger<SelfUpdateService> _logger;

	public SelfUpdateService(ISelfUpdateApi updateApi, ILogger<SelfUpdateService> logger)
	{
		_updateApi = updateApi;
		_logger = logger;
	}

	public async Task<SelfUpdateDecision> CheckAsync(CancellationToken cancellationToken = default)
	{
		SelfUpdateDecision decision = new SelfUpdateDecision(SelfUpdateMode.None, null);
		try
		{
			string? currentStr = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
			SelfVersionInfo info = await _updateApi.GetVersionInfoAsync(cancellationToken);
			SelfUpdateMode mode = DefineMode(currentStr, info);
			decision = new SelfUpdateDecision(mode, info);
		}
		catch (OperationCanceledException ex)
		{
			_logger.LogDebug(ex, "Cancelled");
		}
		catch (Exception ex)
		{
			// Network errors that TryHandle recognizes are left to its own logging, and any other
			// error is logged as critical.
			if (!NetErrorHandler.TryHandle(ex, _logger, out NetError _))
			{
				_logger.LogCritical(ex, "Unknown exception");
			}
		}
		return decision;
	}

	private SelfUpdateMode DefineMode(string? currentStr, SelfVersionInfo info)
	{
		if (currentStr == null)
		{
			// Without a readable own version, an update is forced.
			return SelfUpdateMode.Force;
		}
		// A string that fails strict parsing throws here, and CheckAsync catches it, returning
		// None.
		SemVersion current = SemVersion.Parse(currentStr, SemVersionStyles.Strict);
		if (current.ComparePrecedenceTo(info.MinVersion) < 0)
		{
			return SelfUpdateMode.Force;
		}
		// For example, current 1.2.0 with minimum 1.1.0 and latest 1.3.0 passes the minimum check
		// but is below latest, so the result is Soft.
		if (current.ComparePrecedenceTo(info.LatestVersion) < 0)
		{
			return SelfUpdateMode.Soft;
		}
		return SelfUpdateMode.None;
	}
}
