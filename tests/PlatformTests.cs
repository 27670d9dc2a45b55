/*
 * Runs the driver's Platform through the stub host: apply sends a JSON configuration with the key
 * and a 60 second polling interval. The tests check what gets paired, the error set on the key
 * setting, and what a button press posts to the local cloud.
 */
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Newtonsoft.Json.Linq;
using SOLNOTEC.Devices;
using SOLNOTEC.SDK.GivEnergy.Platform;
using SOLNOTEC.SDK.Platform;
using Xunit;

namespace GivEnergy.Tests
{
	[Collection("cloud")]
	public class PlatformTests
	{
		private readonly Cloud cloud;
		private readonly DriverControllerCreationArgs host = new DriverControllerCreationArgs();
		private readonly List<string> shown = new List<string>();

		public PlatformTests(Cloud cloud)
		{
			this.cloud = cloud;
			cloud.Reset();
			host.Display = text => { lock (shown) shown.Add(text); };
		}

		private Platform apply(string key)
		{
			Platform platform = new Platform(host, new DriverImplementationResources());
			host.Configuration.apply(DataDrivenConfigurationController.ApplyConfigurationAction.Apply, new JObject { { "1323470299", key }, { CPLLCSDKPlatformSettings.cPollingSeconds, 60 } }.ToString());
			return platform;
		}

		[Fact]
		public void Link_pairs_every_inverters_sensors_and_mode_buttons()
		{
			Platform platform = apply("demo-key");
			// The shipped data pairs 13 devices, 4 button lists and 9 sensors, and pairing is
			// awaited for up to about 10 seconds.
			Cloud.WaitFor(() => platform.Paired.Count == 13);
			Assert.Equal(4, platform.Paired.Values.OfType<CPLLCSDKPairedButtonList>().Count());
			Assert.Equal(9, platform.Paired.Values.OfType<CPLLCSDKPairedSensor>().Count());
			Assert.Contains(shown.ToList(), s => s.StartsWith("sensor") && s.Contains(" battery 76 "));
			platform.Dispose();
		}

		[Theory]
		[InlineData("")]
		[InlineData("wrong-key")]
		public void Empty_or_refused_key_ends_in_the_key_setting_error(string key)
		{
			// An empty key and a key the stub answers with 401 both put the same error on the key
			// setting and leave linkedKey null.
			Platform platform = apply(key);
			Assert.Equal("1323534592", host.Configuration.Errors["1323470299"]);
			Assert.Null(platform.linkedKey);
			platform.Dispose();
		}

		[Fact]
		public void Press_posts_the_chosen_item_to_the_preset()
		{
			Platform platform = apply("demo-key");
			Cloud.WaitFor(() => platform.Paired.Count == 13);
			CPLLCSDKPairedButtonList eco = platform.Paired.Values.OfType<CPLLCSDKPairedButtonList>()
				.Single(b => ((GivEnergyMode)b.Device).Preset == "1323551339" && ((GivEnergyMode)b.Device).Inverter.Serial == "SA2214A001");
			// Item 1 of this mode's list posts false under the preset, and the mode's current
			// follows it.
			eco.press(1);
			Assert.False((bool)cloud.Inverter(0)["presets"]["1323551339"]["1323554311"]);
			Assert.Equal(1, ((GivEnergyMode)eco.Device).current);
			platform.Dispose();
		}
	}
}
