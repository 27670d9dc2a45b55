/*
 * Shows the host one sensor device: its availability, power and battery level, refreshed on each
 * update.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Platform.Interfaces;

namespace SOLNOTEC.SDK.Platform
{
	public class CPLLCSDKPairedSensor : IPlatformExtension
	{
		private readonly SOLNOTECSensorDevice sensor;
		private readonly Action<string> show;
		/// <summary>
		/// The kind is used only in the console line written at construction.
		/// </summary>
		private readonly SOLNOTECSensorKind kind;
		private readonly string title;
		private readonly string powerUnit;
		private readonly string levelUnit;
		private readonly string onText;
		private readonly string offText;
		/// <summary>
		/// This is enumerated again on each update, so a lazy sequence shows its current content
		/// every time.
		/// </summary>
		private readonly IEnumerable<KeyValuePair<string, string>> attributes;
		/// <summary>
		/// This is called after each line is shown, and never once the sensor is disposed.
		/// </summary>
		private readonly Action<CPLLCSDKPairedSensor> refreshed;
		private bool disposed;

		// Null texts take the device name, "W", "%", "on" and "off".
		public CPLLCSDKPairedSensor(CPLLCSDKPlatform platform, SOLNOTECSensorDevice device, Action<string> display, SOLNOTECSensorKind kind, string title, string powerUnit, string levelUnit, string onText, string offText, IEnumerable<KeyValuePair<string, string>> attributes, Action<CPLLCSDKPairedSensor> refreshed)
		{
			sensor = device;
			show = display;
			this.kind = kind;
			// A null title is resolved at each update, so a later change to the device name is
			// shown.
			this.title = title;
			this.powerUnit = powerUnit ?? "W";
			this.levelUnit = levelUnit ?? "%";
			this.onText = onText ?? "on";
			this.offText = offText ?? "off";
			this.attributes = attributes ?? new KeyValuePair<string, string>[0];
			this.refreshed = refreshed;
			platform.onConsole?.Invoke("(sensor) " + device.ID + " " + kind);
		}

		public SOLNOTECBaseDevice Device => sensor;

		public void update()
		{
			// After Dispose nothing is shown or refreshed. The platform disposes the old extension
			// when it pairs a device ID again.
			if (disposed)
				return;
			string text = string.Format("sensor {0} {1}: {2}, {3}", sensor.ID, title ?? sensor.Name, sensor.isAvailable ? "available" : "unavailable", sensor.isOn ? onText : offText);
			// An example line is "sensor 7 Meter: available, on power 1500 W battery 80 %".
			if (sensor.powerMeter.hasPower)
				text += string.Format(" power {0} {1}", sensor.powerMeter.power, powerUnit);
			if (sensor.hasBatteryLevel)
				text += string.Format(" battery {0} {1}", sensor.batteryLevel, levelUnit);
			text += string.Concat(attributes.Select(a => " " + a.Key + " " + a.Value));
			show(text);
			refreshed?.Invoke(this);
		}

		public void Dispose()
		{
			disposed = true;
		}
	}
}
