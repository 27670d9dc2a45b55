/*
 * Stand-in for the home-control system's SDK (Crestron.*), which no registry serves: only the
 * types the driver names, with what the platform base needs to receive the host's configuration
 * and apply steps and to show the host what it reports.
 */
using System;
using System.Collections.Generic;

namespace Crestron.SimplSharp
{
	public static class CrestronConsole
	{
		public static void PrintLine(string message)
		{
			Console.WriteLine(message);
		}

		// There is no control system here, so no command is answered.
		public static bool SendControlSystemCommand(string command, ref string response)
		{
			response = string.Empty;
			return false;
		}
	}
}

namespace Crestron.DeviceDrivers.SDK
{
	using Crestron.DeviceDrivers.SDK.EntityModel;

	public class DriverControllerCreationArgs
	{
		public DataDrivenConfigurationController Configuration { get; } = new DataDrivenConfigurationController();

		// Where the host shows what the driver reports.
		public Action<string> Display;
	}

	public class DriverImplementationResources
	{
	}
}

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
	public class DataDrivenConfigurationController
	{
		public enum ApplyConfigurationAction { Validate, Apply }

		// Set by the driver; the host calls apply with a JSON object of setting values.
		public Action<ApplyConfigurationAction, string> onApply;

		// Errors the driver shows on settings, by setting key.
		public Dictionary<string, string> Errors { get; } = new Dictionary<string, string>();

		public void apply(ApplyConfigurationAction action, string configuration)
		{
			onApply?.Invoke(action, configuration);
		}
	}
}

namespace Crestron.DeviceDrivers.EntityModel
{
	// Named in a using of the driver; the namespace needs a type to exist.
	public enum EntityState { Unknown }
}
