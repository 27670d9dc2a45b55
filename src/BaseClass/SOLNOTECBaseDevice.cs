/*
 * The device model every driver device builds on: identity, state flags and the kinds of device
 * (sensor with power meter and battery level, list of buttons, open/close/stop).
 */
using System;


namespace SOLNOTEC.BaseClass
	{
	//---------------------------------------------------------------------------
	public class SOLNOTECBaseDevice
		{
		/// <summary>
		/// CPLLCSDKDeviceButtonList copies this into its own logging only while its owner's
		/// isTesting is true.
		/// </summary>
		public Action<string>	onConsole;

		/// <summary>
		/// The platform keys its paired extensions by ID, so two devices with the same ID replace
		/// each other's pairing.
		/// </summary>
		public string		ID { get; set; } = string.Empty;
		public string		Name { get; set; } = string.Empty;
		public string		URL { get; set; } = string.Empty;
		public string		Address { get; set; } = string.Empty;
		public string		SerialNumber { get; set; } = string.Empty;
		public string		Model { get; set; } = string.Empty;
		public string		Manufacturer { get; set; } = string.Empty;
		public bool			isAvailable { get; set; }
		public bool			isInitialized { get; set; }
		public bool			isOn { get; set; }
		/// <summary>
		/// This stays at DateTime.MinValue until a value is assigned.
		/// </summary>
		public DateTime		lastSeen { get; set; }
		}


	//---------------------------------------------------------------------------
	public class SOLNOTECPowerMeter
		{
		double				value;

		public bool			hasPower { get; set; }
		/// <summary>
		/// This turns true on the first assignment to power, and nothing in this class clears it.
		/// </summary>
		public bool			powerReported { get; private set; }

		/// <summary>
		/// Assigning 0 still marks power as reported, so a reported zero can be told apart from no
		/// report at all.
		/// </summary>
		public double		power {	get { return value; }
									set { this.value = value; powerReported = true; } }
		}


	//---------------------------------------------------------------------------
	public class SOLNOTECSensorDevice : SOLNOTECBaseDevice
		{
		int					level;

		public SOLNOTECPowerMeter	powerMeter { get; } = new SOLNOTECPowerMeter();
		public bool			hasBatteryLevel { get; set; }
		public bool			batteryLevelReported { get; private set; }
		public bool			hasTransition { get; set; }
		public bool			isReadOnly { get; set; }

		/// <summary>
		/// This works like power: level starts at 0, and any assignment, including 0, sets
		/// batteryLevelReported.
		/// </summary>
		public int			batteryLevel {	get { return level; }
											set { level = value; batteryLevelReported = true; } }
		}


	//---------------------------------------------------------------------------
	public class SOLNOTECListButtonsDevice : SOLNOTECBaseDevice
		{
		/// <summary>
		/// A value of -1 means no item. When the paired list shows a current of -1, no button gets
		/// the "*" mark.
		/// </summary>
		public int			current { get; set; } = -1;
		/// <summary>
		/// When this is false and the paired list has useSaveState, the list shows its last press
		/// instead of current.
		/// </summary>
		public bool			hasCurrent { get; set; }
		/// <summary>
		/// While this is false, CPLLCSDKPairedButtonList.press ignores every press.
		/// </summary>
		public bool			usePress { get; set; }


		//-----------------------------------------------------------------------
		public virtual void setPress(int index, string[] values)
			{
			// The base ignores values and only records the index; an override sends the press.
			current = index;
			}
		}


	//---------------------------------------------------------------------------
	public class SOLNOTECBaseDeviceOpenCloseStop : SOLNOTECBaseDevice
		{
		public bool			hasStop { get; set; }
		}


	//---------------------------------------------------------------------------
	public interface ICPLLCOwner
		{
		/// <summary>
		/// CPLLCSDKPlatform returns its debug switch state here. Device UIs read this flag to
		/// decide whether to pass device logging on.
		/// </summary>
		bool	isTesting { get; }
		}
	}
