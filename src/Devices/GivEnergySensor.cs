/*
 * Presents one power reading, with an optional battery level, as a read-only sensor tied to an
 * inverter. Each update returns whether anything reportable changed, and only a change moves
 * lastSeen, so an unchanged value keeps the earlier time.
 */
using System;

using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;


namespace SOLNOTEC.Devices
	{
	//---------------------------------------------------------------------------
	public class GivEnergySensor : SOLNOTECSensorDevice
		{
		GivEnergyInverter		inverter;


		//-----------------------------------------------------------------------
		public GivEnergySensor(GivEnergyInverter inverter, string id, string name)
			{
			Inverter = inverter;
			ID = id;
			Name = name;
			Address = inverter.Account.Address;
			SerialNumber = inverter.Serial;
			Model = inverter.Model;
			Manufacturer = av.mv(1323554568);
			hasTransition = false;
			isReadOnly = true;
			}


		public GivEnergyInverter	Inverter { 	get { return inverter; }
												private set { inverter = value; } }


		//-----------------------------------------------------------------------
		internal bool update(double power)
			{
			onConsole?.Invoke(string.Format(av.mv(1323554539), ID, power));

			// Counts as a change while powerReported is false or when the value differs at all,
			// since the comparison is exact.
			bool	changed = !powerMeter.powerReported ||
						powerMeter.power != power;

			powerMeter.power = power;

			if (changed)
				lastSeen = DateTime.Now;

			return changed;
			}


		//-----------------------------------------------------------------------
		internal bool update(int level, double power)
			{
			onConsole?.Invoke(string.Format(av.mv(1323554450), ID, level, power));

			bool	changed = update(power);

			// A negative level means no level is known; the stored level is left as it was and
			// cannot cause a change.
			if (level >= 0)
				{
				changed |= !batteryLevelReported ||
					 batteryLevel != level;

				batteryLevel = level;
				}

			// isOn follows the sign of power alone, so zero or negative power is off.
			isOn = power > 0;

			if (changed)
				lastSeen = DateTime.Now;

			return changed;
			}
		}
	}
