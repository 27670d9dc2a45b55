/*
 * Reads the plain settings file <module>.settings beside the driver assembly: one name=value per
 * line, # starts a comment. A missing file or name gives the default.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;


namespace SOLNOTEC.Support
	{
	//---------------------------------------------------------------------------
	public class FillIns
		{
		readonly Dictionary<string, string>	values = new Dictionary<string, string>();


		//-----------------------------------------------------------------------
		public FillIns(Assembly assembly, string module)
			{
			string	file = Path.Combine(Path.GetDirectoryName(assembly.Location), module + ".settings");

			if (!File.Exists(file))
				return;

			foreach (string line in File.ReadAllLines(file))
				{
				int		equals = line.IndexOf('=');

				if (!line.TrimStart().StartsWith("#") && equals > 0)
					values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
				}
			}


		//-----------------------------------------------------------------------
		public string getParameter(string name, string defaultValue)
			{
			return values.TryGetValue(name, out string value) ? value : defaultValue;
			}
		}
	}
