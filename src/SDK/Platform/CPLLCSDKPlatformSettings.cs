/*
 * The platform's settings: their definitions, the values the host applied, and the errors shown on
 * them.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace SOLNOTEC.SDK.Platform
{
	public class CPLLCSDKPlatformSettings
	{
		/// <summary>
		/// This name is both the setting's key and the key of its value in an applied
		/// configuration.
		/// </summary>
		public const string cPollingSeconds = "pollingSeconds";

		private readonly Dictionary<string, string> defaults = new Dictionary<string, string>();
		/// <summary>
		/// A later apply overwrites the keys it contains and keeps all other keys.
		/// </summary>
		private readonly Dictionary<string, JToken> values = new Dictionary<string, JToken>();
		/// <summary>
		/// Both limits are 0 until addPollingSeconds sets them.
		/// </summary>
		private int minimumSeconds;
		private int maximumSeconds;

		public string errorText { get; private set; } = string.Empty;
		public string[] errorKeys { get; private set; } = new string[0];

		public void addString(string key, string label, string help, string defaultValue, bool required, bool secret)
		{
			defaults[key] = defaultValue;
		}

		public void addPollingSeconds(int defaultSeconds, int min, int max, string label, string help)
		{
			defaults[cPollingSeconds] = defaultSeconds.ToString();
			minimumSeconds = min;
			maximumSeconds = max;
		}

		public void addNativeSensors()
		{
		}

		public void errorsOn(string text, string[] keys)
		{
			errorText = text;
			errorKeys = keys;
		}

		public string getString(string key)
		{
			// A key that was neither applied nor added throws KeyNotFoundException. Applied values
			// are cast from their JSON token.
			return values.TryGetValue(key, out JToken value) ? (string)value : defaults[key];
		}

		// Kept between the minimum and maximum that addPollingSeconds gave.
		public int getPollingSeconds(string key)
		{
			// For example, with min 30 and max 3600, "10" gives 30 and "5000" gives 3600. Text
			// that is not a number throws FormatException.
			int seconds = int.Parse(getString(key ?? cPollingSeconds));
			return Math.Min(Math.Max(seconds, minimumSeconds), maximumSeconds);
		}

		public void apply(string configuration)
		{
			if (string.IsNullOrEmpty(configuration))
				return;
			// The whole text is parsed before anything is stored, so invalid JSON throws and
			// changes nothing.
			foreach (KeyValuePair<string, JToken> value in JObject.Parse(configuration))
				values[value.Key] = value.Value;
		}
	}
}
