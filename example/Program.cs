/*
 * Plays the host's part: creates the driver's Platform, applies the API key and polling seconds
 * from the command line, prints what the platform shows, and takes commands:
 * "<button> <item>" presses a mode button (both numbered from 1, as listed), "q" quits.
 * Usage: Example <api key> [polling seconds]
 */
using System;
using System.Linq;

using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Newtonsoft.Json.Linq;
using SOLNOTEC.SDK.Platform;

namespace Example
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			DriverControllerCreationArgs host = new DriverControllerCreationArgs { Display = Console.WriteLine };
			SOLNOTEC.SDK.GivEnergy.Platform.Platform platform = new SOLNOTEC.SDK.GivEnergy.Platform.Platform(host, new DriverImplementationResources());
			JObject configuration = new JObject { { "1323470299", args.Length > 0 ? args[0] : string.Empty }, { CPLLCSDKPlatformSettings.cPollingSeconds, args.Length > 1 ? args[1] : "60" } };
			host.Configuration.apply(DataDrivenConfigurationController.ApplyConfigurationAction.Apply, configuration.ToString());
			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "q")
			{
				CPLLCSDKPairedButtonList[] buttons = platform.Paired.Values.OfType<CPLLCSDKPairedButtonList>().OrderBy(b => b.Device.ID).ToArray();
				string[] numbers = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (numbers.Length == 2 && int.TryParse(numbers[0], out int button) && int.TryParse(numbers[1], out int item) && button >= 1 && button <= buttons.Length)
					buttons[button - 1].press(item - 1);
				else
					Console.WriteLine(string.Join(Environment.NewLine, buttons.Select((b, i) => (i + 1) + ": " + b.Device.Name)) + Environment.NewLine + "<button> <item> presses, q quits");
			}
			platform.Dispose();
		}
	}
}
