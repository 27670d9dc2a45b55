/*
 * Exposes one of an inverter's two control presets as a list-button device. A press is passed to
 * the owning account, command builds the JSON request for a chosen index, and update reads a
 * setting back and maps it to an item index. setCurrent records that index and sets isOn. The
 * preset listed first in cPresets is a two-item boolean setting in which index 0 means true; any
 * other preset uses a four-item list and sends and reads the index as a number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;

using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;


namespace SOLNOTEC.Devices
	{
	//---------------------------------------------------------------------------
	public class GivEnergyMode: SOLNOTECListButtonsDevice
		{
		GivEnergyInverter	inverter;
		string				preset;
		List<string>		items;
		/// <summary>
		/// When set, the next accepted update reports a change even if the index is unchanged, then
		/// clears the flag.
		/// </summary>
		internal volatile bool					forceChanged;

		public const string			cEco = "eco-mode";
		public const string			cPause = "pause-battery";


		public GivEnergyMode(GivEnergyInverter inverter, string preset)
			{
			Inverter = inverter;
			Preset = preset;

			// isEco chooses the item list, the ID suffix and the display name set below.
			bool	isEco = preset == av.mv(1323551339);

			Items = isEco ?
					cEcoItems :
					cPauseItems;

			// Uses the same prefix, serial and separator as the sensor IDs, with a suffix per
			// preset.
			ID = av.mv(1323551119) + inverter.Serial + av.mv(1323551129) + (isEco ? av.mv(1323554653) : av.mv(1323554641));
			Name = inverter.deviceName(isEco ? av.mv(1323554683) : av.mv(1323554663));
			Address = inverter.Account.Address;
			SerialNumber = inverter.Serial;
			Model = inverter.Model;
			Manufacturer = av.mv(1323554568);
			usePress = true;
			hasCurrent = true;
			isInitialized = true;
			}


		public static readonly string[]	cPresets = { av.mv(1323551339),
													 av.mv(1323554584) };

		public static readonly List<string>	cEcoItems = new List<string> { av.mv(1323554604),
																		   av.mv(1323554615) };

		public static readonly List<string>	cPauseItems = new List<string> { av.mv(1323554753),
																			 av.mv(1323554768),
																			 av.mv(1323554789),
																			 av.mv(1323554811) };


		public GivEnergyInverter	Inverter { 	get { return inverter; }
												private set { inverter = value; } }

		public string				Preset { 	get { return preset; }
												private set { preset = value; } }

		public List<string>			Items { 	get { return items; }
												private set { items = value; } }

		//-----------------------------------------------------------------------
		public override string ToString()
			{
			// An index outside Items shows a placeholder instead of throwing.
			return string.Format(av.mv(1323554698),
								 ID,
								 current >= 0 && current < Items.Count ?
								 Items[current] :
								 av.mv(1323554732),
								 isAvailable);
			}


		//-----------------------------------------------------------------------
		public override void setPress(int index, string[] values)
			{
			onConsole?.Invoke(string.Format(av.mv(1323554740), ID, index));
			// setPress does not change current itself; it hands this mode and the index to the
			// account's Apply.
			Inverter.Account.Apply(this, index);
			}


		//-----------------------------------------------------------------------
		internal JObject command(int index)
			{
			onConsole?.Invoke(string.Format(av.mv(1323554395), ID, index));

			if (Preset == av.mv(1323551339))
				return new JObject { { av.mv(1323554311), index == 0 } };

			return new JObject { { av.mv(1323554426), index } };
			}


		//-----------------------------------------------------------------------
		internal bool setCurrent(int index)
			{
			onConsole?.Invoke(string.Format(av.mv(1323554325), ID, index));

			bool	changed = current != index;

			current = index;
			// isOn reads differently per preset: the first preset is on at index 0, the others at
			// any index but 0.
			isOn = Preset == av.mv(1323551339) ?
					index == 0 :
					index != 0;

			return changed;
			}


		//-----------------------------------------------------------------------
		internal bool update(JObject data)
			{
			onConsole?.Invoke(av.mv(1323554362) + ID + av.mv(1323550302) + data.ToString(Formatting.None));

			int		index;

			if (Preset == av.mv(1323551339))
				{
				JToken	value = data[av.mv(1323554311)];

				if (value == null ||
					value.Type == JTokenType.Null)
					return false;

				// Mirrors command, where true maps to index 0 and anything else to 1; isTrue also
				// accepts matching text.
				index = !isTrue(value) ? 1 : 0;
				}
			else
				{
				JToken	value = data[av.mv(1323554426)];

				if (value == null ||
					value.Type == JTokenType.Null)
					return false;

				// The cast truncates, so 2.7 gives 2, and unparsable text gives 0; an index
				// outside Items is ignored and reports no change.
				index = (int)GivEnergyInverter.number(value);

				if (index < 0 ||
					index >= Items.Count)
					return false;
				}

			// setCurrent is evaluated first, so the index is stored even when only forceChanged
			// makes the result true.
			bool	changed = setCurrent(index) || forceChanged;

			forceChanged = false;
			return changed;
			}


		//-----------------------------------------------------------------------
		static bool isTrue(JToken token)
			{
			if (token.Type == JTokenType.Boolean)
				return (bool)token;

			string	text = GivEnergyInverter.text(token).Trim().ToLowerInvariant();

			// Non-boolean tokens are compared after trimming and lowering, so padded or upper-case
			// text still matches.
			return text == av.mv(1323554518) ||
				   text == av.mv(1323554531) ||
				   text == av.mv(1323550365);
			}
		}
	}
