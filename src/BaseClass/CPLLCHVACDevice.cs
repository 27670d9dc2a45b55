/*
 * An HVAC device: its flags, values, setpoint ranges and modes. The commands record what was
 * asked, so a device without its own transport shows the result.
 */
using System.Collections.Generic;


namespace SOLNOTEC.BaseClass
	{
	//---------------------------------------------------------------------------
	public class SOLNOTECRange
		{
		public double		min { get; set; }
		public double		max { get; set; }
		public double		step { get; set; }
		public double		value { get; set; }
		}


	//---------------------------------------------------------------------------
	public class CPLLCHVACDevice : SOLNOTECBaseDevice
		{
		/// <summary>
		/// The temperature values below are plain numbers with no unit of their own; this flag is
		/// the only scale marker the device carries.
		/// </summary>
		public bool			isCentigrade { get; set; }
		/// <summary>
		/// The mode lists start empty, and sendModeCommand and the other commands store any string
		/// without checking it against these lists.
		/// </summary>
		public List<string>	modes { get; set; } = new List<string>();
		public List<string>	fanModes { get; set; } = new List<string>();
		public List<string>	swingModes { get; set; } = new List<string>();
		public List<string>	smartModes { get; set; } = new List<string>();
		public bool			hasThermostat { get; set; }
		public bool			hasSync { get; set; }
		public bool			hasCurrentTemp { get; set; }
		public bool			hasHumidity { get; set; }
		public bool			useSingleSetPoint { get; set; }
		public double		humidity { get; set; }
		public bool			hasSlab { get; set; }
		public bool			hasSlabSwitch { get; set; }
		public bool			slabOn { get; set; }
		public bool			hasFloorTemp { get; set; }
		public double		floorTemp { get; set; }
		public int			fanSpeed { get; set; }
		/// <summary>
		/// The current modes start as empty strings, never null, so an unset mode reads as empty.
		/// </summary>
		public string		currentMode { get; set; } = string.Empty;
		public string		currentFanMode { get; set; } = string.Empty;
		public string		currentSwing { get; set; } = string.Empty;
		public string		currentSmart { get; set; } = string.Empty;
		public double		currentTemp { get; set; }
		/// <summary>
		/// The setters write into these objects, so none of them may be replaced with null. Nothing
		/// here keeps value within min and max or on a step.
		/// </summary>
		public SOLNOTECRange	heat { get; set; } = new SOLNOTECRange();
		public SOLNOTECRange	cool { get; set; } = new SOLNOTECRange();
		public SOLNOTECRange	auto { get; set; } = new SOLNOTECRange();
		public SOLNOTECRange	slab { get; set; } = new SOLNOTECRange();


		/// <summary>
		/// The base commands only record what was asked. An override that talks to a real device
		/// replaces this, and it keeps the recorded value only if it calls base.
		/// </summary>
		public virtual void sendModeCommand(string mode) { currentMode = mode; }

		public virtual void sendFanCommand(string command) { currentFanMode = command; }

		public virtual void sendSwingCommand(string command) { currentSwing = command; }

		public virtual void sendSmartCommand(string command) { currentSmart = command; }

		/// <summary>
		/// Only value changes; min, max and step stay as they were.
		/// </summary>
		public virtual void setHeatTemp(double temp) { heat.value = temp; }

		public virtual void setCoolTemp(double temp) { cool.value = temp; }

		public virtual void setAutoTemp(double temp) { auto.value = temp; }

		public virtual void setSlabTemp(double temp) { slab.value = temp; }

		public virtual void setSlabOn(bool on) { slabOn = on; }

		public virtual void setFanSpeed(int speed) { fanSpeed = speed; }

		/// <summary>
		/// Nothing is sent; the call only logs, and is silent while onConsole is null.
		/// </summary>
		public virtual void sync() { onConsole?.Invoke("sync() " + Name); }
		}
	}
