/*
 * Models one inverter and the sensor and mode devices that belong to it. The constructor and
 * update read fixed details from an inverter record: model, firmware, whether controls exist and
 * whether a battery is fitted. updateStatus reads a live-data record. It creates the solar,
 * grid-import, grid-export and house-use sensors on its first accepted call and adds a battery
 * sensor once battery data appears, filling the caller's changed and seen collections. getMode
 * creates the two mode devices on demand, devices enumerates every child made so far, and text and
 * number are forgiving JSON readers shared with the other classes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;


namespace SOLNOTEC.Devices
	{
	//---------------------------------------------------------------------------
	public class GivEnergyInverter
		{
		SOLNOTECGivEnergy	account;
		string			serial;
		string			model = string.Empty;
		string			firmware = string.Empty;
		bool			controllable;
		bool			hasBattery;
		string			status = string.Empty;
		GivEnergySensor	solar;
		GivEnergySensor	gridImport;
		GivEnergySensor	gridExport;
		GivEnergySensor	houseUse;
		GivEnergySensor	battery;
		GivEnergyMode	eco;
		GivEnergyMode	pause;
		/// <summary>
		/// Appended by deviceName to every child name; children take their name when created, so
		/// setShowSerial must run before they are built for the suffix to reach them.
		/// </summary>
		string			nameSuffix = string.Empty;


		/// <summary>
		/// Copied into each sensor and mode when it is created, so assigning it later does not
		/// reach children already built.
		/// </summary>
		public System.Action<string>		onConsole;


		public GivEnergyInverter(SOLNOTECGivEnergy account, string serial, JObject inverter)
			{
			Account = account;
			Serial = serial;
			// update runs while onConsole is still unassigned, so nothing is logged for the
			// initial record.
			update(inverter);
			}


		public SOLNOTECGivEnergy		Account { 	get { return account; }
												private set { account = value; } }

		public string				Serial {		get { return serial; }
													private set { serial = value; } }

		public string				Model {			get { return model; }
													private set { model = value; } }

		public string				Firmware {		get { return firmware; }
													private set { firmware = value; } }

		public bool					Controllable {	get { return controllable; }
													private set { controllable = value; } }

		public bool					HasBattery {	get { return hasBattery; }
													private set { hasBattery = value; } }

		public string				Status {		get { return status; }
													private set { status = value; } }

		public GivEnergySensor		Solar {			get { return solar; }
													private set { solar = value; } }

		public GivEnergySensor		GridImport {	get { return gridImport; }
													private set { gridImport = value; } }

		public GivEnergySensor		GridExport {	get { return gridExport; }
													private set { gridExport = value; } }

		public GivEnergySensor		HouseUse {		get { return houseUse; }
													private set { houseUse = value; } }

		public GivEnergySensor		Battery {		get { return battery; }
													private set { battery = value; } }

		public GivEnergyMode		Eco {			get { return eco; }
													private set { eco = value; } }

		public GivEnergyMode		Pause {			get { return pause; }
													private set { pause = value; } }

		//-----------------------------------------------------------------------
		internal void update(JObject data)
			{
			onConsole?.Invoke(av.mv(1323551447) + Serial);

			// Each section is read with 'as' and null-propagation, so a null record or a missing
			// or wrongly typed section gives null here and the derived values fall back to empty
			// or false instead of throwing.
			JObject			info = data?[av.mv(1323551478)] as JObject;
			JObject			versions = data?[av.mv(1323551363)] as JObject;
			JObject			extra = data?[av.mv(1323551384)] as JObject;
			JArray			controls = data?[av.mv(1323551075)] as JArray;
			JArray			batteries = extra?[av.mv(1323551087)] as JArray;
			string			versionA = text(versions?[av.mv(1323551414)]);
			string			versionB = text(versions?[av.mv(1323551040)]);

			Model = text(info?[av.mv(1323551402)]);
			// Firmware stays empty only when both version parts are empty; otherwise both parts
			// are joined with their separators and the whole string is trimmed.
			Firmware = versionA == string.Empty && versionB == string.Empty ? string.Empty : (av.mv(1323551050) + versionA + av.mv(1323551063) + versionB).Trim();
			// Counts as controllable if the controls array holds at least one object; plain values
			// in the array are ignored.
			Controllable = controls?.Any(c => c.Type == JTokenType.Object) ?? false;
			// A battery is assumed when the extra section lists any batteries or the info section
			// has a non-empty value under this key.
			HasBattery = (batteries?.Count ?? 0) > 0 || text(info?[av.mv(1323551103)]) != string.Empty;
			}


		//-----------------------------------------------------------------------
		public override string ToString()
			{
			return av.mv(1323550992) + Serial + av.mv(1323550302) + Model + av.mv(1323550302) + Status;
			}


		//-----------------------------------------------------------------------
		internal void setShowSerial(bool show)
			{
			onConsole?.Invoke(string.Format(av.mv(1323551019), Serial, show));

			nameSuffix = show ? av.mv(1323550302) + Serial : string.Empty;
			}


		//-----------------------------------------------------------------------
		internal string deviceName(string name)
			{
			onConsole?.Invoke(av.mv(1323551182) + name);
			return name + nameSuffix;
			}


		//-----------------------------------------------------------------------
		GivEnergySensor createSensor(string kind, string name)
			{
			onConsole?.Invoke(av.mv(1323551215) + kind);
			// The ID joins a prefix, the serial, a separator and the kind, making it unique per
			// kind and inverter; the nested initializer sets hasPower on the sensor's existing
			// powerMeter object.
			return new GivEnergySensor(this, av.mv(1323551119) + Serial + av.mv(1323551129) + kind, deviceName(name))
				{ onConsole = onConsole,
				  powerMeter = { hasPower = true } };
			}


		//-----------------------------------------------------------------------
		internal bool updateStatus(JObject data, List<SOLNOTECBaseDevice> changed, HashSet<SOLNOTECBaseDevice> seen)
			{
			onConsole?.Invoke(av.mv(1323551137) + Serial);

			// data is indexed directly, so unlike update a null record throws here.
			Status = text(data[av.mv(1323550785)]);

			// On a matching status the method returns false before any sensor is touched, so if
			// this is the first call no sensors exist yet.
			if (Status.Equals(av.mv(1323550796), StringComparison.OrdinalIgnoreCase))
				return false;

			double	solarPower = number((data[av.mv(1323550809)] as JObject)?[av.mv(1323550821)]);
			double	gridPower = number((data[av.mv(1323550833)] as JObject)?[av.mv(1323550821)]);
			double	housePower = number(data[av.mv(1323550842)]);

			// The four core sensors are always created together, so testing Solar alone is enough.
			if (Solar == null)
				{
				Solar = createSensor(av.mv(1323550809), av.mv(1323550732));
				GridImport = createSensor(av.mv(1323550757), av.mv(1323550775));
				GridExport = createSensor(av.mv(1323550921), av.mv(1323550939));
				HouseUse = createSensor(av.mv(1323550957), av.mv(1323550969));
				}

			if (Solar.update(solarPower))
				changed.Add(Solar);

			// Grid power is split by sign, negative as import and positive as export; for example
			// -1200 gives import 1200 and export 0, while 800 gives import 0 and export 800.
			if (GridImport.update(Math.Max(0, -gridPower)))
				changed.Add(GridImport);

			if (GridExport.update(Math.Max(0, gridPower)))
				changed.Add(GridExport);

			if (HouseUse.update(housePower))
				changed.Add(HouseUse);

			// Every core sensor is marked seen on each accepted status, even when its value did
			// not change.
			seen.Add(Solar);
			seen.Add(GridImport);
			seen.Add(GridExport);
			seen.Add(HouseUse);

			JObject	batteryData = data[av.mv(1323550857)] as JObject;
			JToken	batteryLevel = batteryData?[av.mv(1323550871)];

			// The battery sensor is created at most once, and only when the level token is present
			// and not null and either a battery is known, the level is positive or battery power
			// is non-zero.
			if (Battery == null &&
				(HasBattery ||
				 number(batteryLevel) > 0 ||
				 number(batteryData?[av.mv(1323550821)]) != 0) &&
				batteryLevel != null &&
				batteryLevel.Type != JTokenType.Null)
				{
				Battery = createSensor(av.mv(1323550857), av.mv(1323550885));
				Battery.hasBatteryLevel = true;
				}

			if (Battery != null)
				{
				// A missing level becomes -1, which the sensor treats as no level; otherwise the
				// level is rounded and clamped, so 101.6 gives 100 and -3 gives 0.
				int	level = batteryLevel == null || batteryLevel.Type == JTokenType.Null ?
						-1 :
						(int)Math.Max(0, Math.Min(100, Math.Round(number(batteryLevel))));

				// Battery power is negated, so a negative value in the data becomes a positive
				// reading, which the sensor reports as on.
				if (Battery.update(level, -number(batteryData?[av.mv(1323550821)])))
					changed.Add(Battery);

				seen.Add(Battery);
				}

			// true means the status was accepted and the sensors were refreshed.
			return true;
			}


		//-----------------------------------------------------------------------
		internal GivEnergyMode getMode(string preset)
			{
			onConsole?.Invoke(av.mv(1323550899) + preset);

			// Only the preset listed first in GivEnergyMode.cPresets maps to Eco; any other
			// string, including an unknown one, returns or creates Pause.
			if (preset == av.mv(1323551339))
				{
				if (Eco == null)
					Eco = new GivEnergyMode(this, preset)
						{ onConsole = onConsole };

				return Eco;
				}

			if (Pause == null)
				Pause = new GivEnergyMode(this, preset)
					{ onConsole = onConsole };

			return Pause;
			}


		//-----------------------------------------------------------------------
		internal IEnumerable<SOLNOTECBaseDevice> devices()
			{
			// Yields in a fixed order and skips children not yet created.
			if (Solar != null)
				yield return Solar;

			if (GridImport != null)
				yield return GridImport;

			if (GridExport != null)
				yield return GridExport;

			if (HouseUse != null)
				yield return HouseUse;

			if (Battery != null)
				yield return Battery;

			if (Eco != null)
				yield return Eco;

			if (Pause != null)
				yield return Pause;
			}


		//-----------------------------------------------------------------------
		internal static string text(JToken token)
			{
			// Containers and nulls give an empty string; scalars are formatted with the invariant
			// culture, so 1.5 reads as "1.5" whatever the system locale.
			if (token == null ||
				token.Type == JTokenType.Null ||
				token.Type == JTokenType.Array ||
				token.Type == JTokenType.Object)
				return string.Empty;

			if (!(token is JValue value) || value.Value == null)
				return string.Empty;

			return Convert.ToString(value.Value, CultureInfo.InvariantCulture) ?? string.Empty;
			}


		//-----------------------------------------------------------------------
		internal static double number(JToken token)
			{
			if (token == null ||
				token.Type == JTokenType.Null ||
				token.Type == JTokenType.Array ||
				token.Type == JTokenType.Object)
				return 0;

			// Numeric tokens convert directly; other scalars go through text and an invariant
			// parse, so "2.5" gives 2.5, while "n/a" or a boolean (text gives "True") gives 0.
			if (token.Type == JTokenType.Integer ||
				token.Type == JTokenType.Float)
				return (double)token;

			return double.TryParse(text(token), NumberStyles.Float, CultureInfo.InvariantCulture, out double result) ? result : 0;
			}
		}
	}
