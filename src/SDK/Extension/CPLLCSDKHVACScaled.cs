/*
 * Presents a wrapped HVAC device in the shown temperature unit, which the constructor's celsius
 * flag picks, while the wrapped device keeps its own unit. refresh copies the wrapped device's
 * flags and modes and converts its temperatures and setpoint ranges into shown units, snapped to
 * 0.5 in Celsius or 1 in Fahrenheit. Setpoints go the other way: each override converts the shown
 * value back to device units, snaps and clamps it to the device's own range, then calls the
 * wrapped device. refresh runs once in the constructor and must be called again to pick up later
 * changes.
 */
using System;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
	public class CPLLCSDKHVACScaled : CPLLCHVACDevice
	{
		/// <summary>
		/// The wrapped device; every read and command goes to it, and its ranges stay in its own
		/// unit.
		/// </summary>
		private CPLLCHVACDevice hvacDevice;
		private ICPLLCOwner deviceOwner;

		/// <summary>
		/// setDevice must run before refresh, because refresh reads everything through the Device
		/// property.
		/// </summary>
		public CPLLCSDKHVACScaled(ICPLLCOwner owner, CPLLCHVACDevice device, bool celsius)
		{
			this.setOwner(owner);
			this.setDevice(device);
			isCentigrade = celsius;
			ID = device.ID;
			Name = device.Name;
			Manufacturer = device.Manufacturer;
			Model = device.Model;
			modes = device.modes;
			fanModes = device.fanModes;
			swingModes = device.swingModes;
			smartModes = device.smartModes;
			refresh();
		}

		public CPLLCHVACDevice Device
		{
			get
			{
				return hvacDevice;
			}
		}

		private void setDevice(CPLLCHVACDevice value)
		{
			hvacDevice = value;
		}

		// console support

		private ICPLLCOwner getOwner()
		{
			return deviceOwner;
		}

		private void setOwner(ICPLLCOwner value)
		{
			deviceOwner = value;
		}

		/// <summary>
		/// Returns the console writer when the owner is testing, and also when there is no owner,
		/// since the null-coalesce defaults to true; otherwise null, so each ?.Invoke skips
		/// building its message.
		/// </summary>
		private Action<string> testConsole()
		{
			if (!(this.getOwner()?.isTesting ?? true))
			{
				return null;
			}
			return onConsole;
		}

		private double setpointStep()
		{
			if (!isCentigrade)
			{
				return 1d;
			}
			return 0.5;
		}

		public void refresh()
		{
			testConsole()?.Invoke(string.Format(av.mv(1323497958), Name, this.Device));
			isOn = this.Device.isOn;
			isAvailable = this.Device.isAvailable;
			isInitialized = this.Device.isInitialized;
			hasThermostat = this.Device.hasThermostat;
			hasSync = this.Device.hasSync;
			hasCurrentTemp = this.Device.hasCurrentTemp;
			hasHumidity = this.Device.hasHumidity;
			useSingleSetPoint = this.Device.useSingleSetPoint;
			humidity = this.Device.humidity;
			hasSlab = this.Device.hasSlab;
			hasSlabSwitch = this.Device.hasSlabSwitch;
			slabOn = this.Device.slabOn;
			hasFloorTemp = this.Device.hasFloorTemp;
			// Floor and current temperatures are converted and rounded to one decimal, not snapped
			// to the setpoint step.
			floorTemp = Math.Round(this.toShown(this.Device.floorTemp), 1);
			fanSpeed = this.Device.fanSpeed;
			currentMode = this.Device.currentMode;
			currentFanMode = this.Device.currentFanMode;
			currentSwing = this.Device.currentSwing;
			currentSmart = this.Device.currentSmart;
			currentTemp = Math.Round(this.toShown(this.Device.currentTemp), 1);
			heat = this.scaleRange(this.Device.heat);
			cool = this.scaleRange(this.Device.cool);
			auto = this.scaleRange(this.Device.auto);
			slab = this.scaleRange(this.Device.slab);
		}

		// celsius conversion and scaling

		public double toShown(double value)
		{
			return CPLLCSDKExtensionBase.convertTemperature(value, this.Device.isCentigrade, isCentigrade);
		}

		public double toDevice(double value)
		{
			return CPLLCSDKExtensionBase.convertTemperature(value, isCentigrade, this.Device.isCentigrade);
		}

		/// <summary>
		/// Converts, snaps to the range's step (or 0.5/1 by the device's unit when that step is
		/// zero or less) and clamps to the device range. Example, step 0.5, range 10..30: a
		/// converted 21.3 becomes 21.5; 35 becomes 30.
		/// </summary>
		public double toDevice(double value, SOLNOTECRange range)
		{
			double step = range.step > 0.0 ? range.step : (this.Device.isCentigrade ? 0.5 : 1.0);
			return Math.Min(Math.Max(CPLLCSDKHVACScaled.roundToStep(this.toDevice(value), step), range.min), range.max);
		}

		public double toShownSetpoint(double value)
		{
			return CPLLCSDKHVACScaled.roundToStep(this.toShown(value), this.setpointStep());
		}

		/// <summary>
		/// A null range gives the snapped value unclamped; otherwise the device-unit range is
		/// scaled first so the clamp compares shown units.
		/// </summary>
		public double toShownSetpoint(double value, SOLNOTECRange range)
		{
			double shown = this.toShownSetpoint(value);
			if (range == null)
			{
				return shown;
			}
			SOLNOTECRange shownRange = this.scaleRange(range);
			return Math.Min(Math.Max(shown, shownRange.min), shownRange.max);
		}

		// helper

		private SOLNOTECRange scaleRange(SOLNOTECRange range)
		{
			double min = Math.Ceiling(this.toShown(range.min) / this.setpointStep() - 1E-06) * this.setpointStep();
			double max = Math.Floor(this.toShown(range.max) / this.setpointStep() + 1E-06) * this.setpointStep();
			double upper = Math.Max(min, max);
			double value = Math.Min(Math.Max(this.toShownSetpoint(range.value), min), upper);
			return new SOLNOTECRange() { min = min, max = upper, step = this.setpointStep(), value = value };
		}

		/// <summary>
		/// Halves round away from zero, then two decimals drop float residue: 21.25 at step 0.5 is
		/// 42.5 steps, rounds to 43, giving 21.5.
		/// </summary>
		private static double roundToStep(double value, double step)
		{
			return Math.Round(Math.Round(value / step, MidpointRounding.AwayFromZero) * step, 2);
		}

		// control

		public override void sendModeCommand(string mode)
		{
			testConsole()?.Invoke(av.mv(1323497872) + Name + av.mv(1323497898) + mode);
			this.Device.sendModeCommand(mode);
		}

		public override void sendFanCommand(string command)
		{
			testConsole()?.Invoke(av.mv(1323497872) + Name + av.mv(1323497541) + command);
			this.Device.sendFanCommand(command);
		}

		public override void sendSwingCommand(string command)
		{
			testConsole()?.Invoke(av.mv(1323497872) + Name + av.mv(1323497565) + command);
			this.Device.sendSwingCommand(command);
		}

		public override void sendSmartCommand(string command)
		{
			testConsole()?.Invoke(av.mv(1323497872) + Name + av.mv(1323497591) + command);
			this.Device.sendSmartCommand(command);
		}

		public override void setHeatTemp(double temp)
		{
			testConsole()?.Invoke(string.Format(av.mv(1323497489), Name, temp));
			// The clamp uses the wrapped device's unscaled heat range, in device units.
			this.Device.setHeatTemp(this.toDevice(temp, this.Device.heat));
		}

		public override void setCoolTemp(double temp)
		{
			testConsole()?.Invoke(string.Format(av.mv(1323497535), Name, temp));
			this.Device.setCoolTemp(this.toDevice(temp, this.Device.cool));
		}

		public override void setAutoTemp(double temp)
		{
			testConsole()?.Invoke(string.Format(av.mv(1323497709), Name, temp));
			this.Device.setAutoTemp(this.toDevice(temp, this.Device.auto));
		}

		public override void setSlabTemp(double temp)
		{
			testConsole()?.Invoke(string.Format(av.mv(1323497627), Name, temp));
			this.Device.setSlabTemp(this.toDevice(temp, this.Device.slab));
		}

		public override void setSlabOn(bool on)
		{
			testConsole()?.Invoke(string.Format(av.mv(1323468617), Name, on));
			this.Device.setSlabOn(on);
		}

		public override void setFanSpeed(int speed)
		{
			testConsole()?.Invoke(string.Format(av.mv(1323468661), Name, speed));
			this.Device.setFanSpeed(speed);
		}

		public override void sync()
		{
			testConsole()?.Invoke(av.mv(1323497872) + Name + av.mv(1323468579));
			this.Device.sync();
		}

		// push controls

		public void pushHeat()
		{
			testConsole()?.Invoke(string.Format(av.mv(1323468590), Name, heat.value));
			// Stores the converted, snapped and clamped value in the device's heat range without
			// calling setHeatTemp; pushCool and pushAuto do the same.
			this.Device.heat.value = this.toDevice(heat.value, this.Device.heat);
		}

		public void pushCool()
		{
			testConsole()?.Invoke(string.Format(av.mv(1323468763), Name, cool.value));
			this.Device.cool.value = this.toDevice(cool.value, this.Device.cool);
		}

		public void pushAuto()
		{
			testConsole()?.Invoke(string.Format(av.mv(1323468676), Name, auto.value));
			this.Device.auto.value = this.toDevice(auto.value, this.Device.auto);
		}

		public void pushMode()
		{
			testConsole()?.Invoke(av.mv(1323497872) + Name + av.mv(1323468721) + currentMode);
			this.Device.currentMode = currentMode;
		}
	}
}
