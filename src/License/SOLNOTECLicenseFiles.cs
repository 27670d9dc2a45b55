/*
 * Reads the driver's version from its assembly.
 */
using System.Reflection;


namespace SOLNOTEC.License
	{
	//---------------------------------------------------------------------------
	public static class SOLNOTECLicenseFiles
		{
		public static string driverVersion(Assembly assembly)
			{
			// Prefers the informational version, then the assembly version, and otherwise returns
			// an empty string, so the result is never null.
			return assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ??
				   assembly.GetName().Version?.ToString() ??
				   string.Empty;
			}
		}
	}
