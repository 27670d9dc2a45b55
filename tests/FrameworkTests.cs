/*
 * Checks framework parts that need no cloud: the debug switch that follows a flag file, and the
 * home version read through the stub console. It also covers UIX buttons built from device
 * settings, Celsius scaling of a Fahrenheit HVAC device, and a list interlock. The class is its
 * own owner, with isTesting true, for the parts that take one.
 */
using System.Collections.Generic;
using System.IO;
using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Extension;
using Xunit;

namespace GivEnergy.Tests
{
	public class FrameworkTests : ICPLLCOwner
	{
		public bool isTesting => true;

		[Fact]
		public void Debug_switch_follows_its_flag_file_and_atStart_keeps_it_on()
		{
			// The flag is a file named for the test assembly, in the folder 1323554103; it is
			// deleted first so the switch starts off.
			string flag = Path.Combine("1323554103", typeof(FrameworkTests).Assembly.GetName().Name);
			Directory.CreateDirectory("1323554103");
			File.Delete(flag);
			List<bool> changes = new List<bool>();
			// The switch built with true stays on even after the flag is removed; the other one
			// reports each change, first true and then false.
			using (SOLNOTECDebugSwitch debug = new SOLNOTECDebugSwitch(typeof(FrameworkTests).Assembly, "test", false) { onChanged = changes.Add })
			using (SOLNOTECDebugSwitch always = new SOLNOTECDebugSwitch(typeof(FrameworkTests).Assembly, "test", true))
			{
				debug.Start();
				always.Start();
				Assert.False(debug.isOn);
				File.WriteAllText(flag, string.Empty);
				Cloud.WaitFor(() => changes.Count == 1);
				Assert.True(debug.isOn);
				File.Delete(flag);
				Cloud.WaitFor(() => changes.Count == 2);
				Assert.Equal(new[] { true, false }, changes);
				Assert.True(always.isOn);
			}
		}

		[Fact]
		public void Home_version_without_a_control_system_answer_is_unknown()
		{
			// The stub console answers no command, so the version is empty, and the third argument
			// of atLeast decides the answer for an unknown version.
			Assert.Equal(string.Empty, SOLNOTECHomeVersion.version());
			Assert.True(SOLNOTECHomeVersion.atLeast(1, 0, true));
			Assert.False(SOLNOTECHomeVersion.atLeast(1, 0));
		}

		[Fact]
		public void UIX_buttons_copy_their_settings_and_navigate_never_stacks()
		{
			CPLLCSDKDeviceSettings settings = new CPLLCSDKDeviceSettings { uiOpening = "opening", uiClosing = "closing", uiStop = "stop", hasOpen = true, iconClose = "down" };
			CPLLCSDKUIXButton open = CPLLCSDKUIX.openButton(settings);
			CPLLCSDKUIXButton close = CPLLCSDKUIX.closeButton(settings);
			CPLLCSDKUIXButton stop = CPLLCSDKUIX.stopButton(new SOLNOTECBaseDeviceOpenCloseStop { hasStop = true }, settings);
			Assert.Equal("opening", open.uiMoving);
			Assert.True(open.active);
			Assert.Equal("closing", close.uiMoving);
			Assert.Equal("down", close.icon);
			Assert.False(close.active);
			Assert.Equal("stop", stop.uiMoving);
			Assert.True(stop.active);
			string once = CPLLCSDKUIX.navigate("page");
			Assert.Equal(once, CPLLCSDKUIX.navigate(once));
		}

		[Fact]
		public void HVAC_scaled_converts_Celsius_setpoints_to_a_Fahrenheit_device()
		{
			// Trace: heat 50 to 86 °F with value 68 becomes 10 to 30 with 20 °C, and auto 90 °F
			// becomes 32 °C, which pushAuto writes back as 90. Then 21.3 °C is 70.3 °F, giving 70,
			// and 35 °C is 95 °F, held at the maximum 86.
			CPLLCHVACDevice device = new CPLLCHVACDevice { heat = new SOLNOTECRange { min = 50, max = 86, step = 1, value = 68 }, auto = new SOLNOTECRange { min = 50, max = 95, step = 1, value = 90 } };
			CPLLCSDKHVACScaled scaled = new CPLLCSDKHVACScaled(this, device, true);
			Assert.Equal(10, scaled.heat.min);
			Assert.Equal(30, scaled.heat.max);
			Assert.Equal(20, scaled.heat.value);
			Assert.Equal(32, scaled.auto.value);
			scaled.pushAuto();
			Assert.Equal(90, device.auto.value);
			scaled.setHeatTemp(21.3);
			Assert.Equal(70, device.heat.value);
			scaled.setHeatTemp(35);
			Assert.Equal(86, device.heat.value);
		}

		[Fact]
		public void List_interlock_sets_one_mode_and_ignores_unknown_ones()
		{
			// The list has three items, so mode9 is ignored and Current keeps mode2.
			CPLLCSDKDeviceListInterlock list = new CPLLCSDKDeviceListInterlock(this, new SOLNOTECListButtonsDevice { Name = "modes" }, "mode", 3);
			Assert.Equal(string.Empty, list.Current);
			list.setMode("mode2");
			Assert.Equal("mode2", list.Current);
			list.setMode("mode9");
			Assert.Equal("mode2", list.Current);
		}
	}
}
