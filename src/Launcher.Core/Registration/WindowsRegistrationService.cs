/*
 * On Windows, stores the running executable's path as a value under a per-user registry key,
 * creating the key when missing. It returns without writing when the process path is unavailable.
 */
using Microsoft.Win32;
using System;
using System.Reactive;
using System.Runtime.Versioning;

namespace Launcher.Core.Registration;

[SupportedOSPlatform("windows")]
public class WindowsRegistrationService : IRegistrationService
{
	public void Register()
	{
		string subKey = "Software\\EvviBex\\OmnicHub";
		string? path = Environment.ProcessPath;
		if (string.IsNullOrEmpty(path))
		{
			return;
		}
		using RegistryKey key = Registry.CurrentUser.CreateSubKey(subKey);
		key.SetValue("Path", path);
	}
}
