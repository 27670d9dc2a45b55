/*
 * Shared helpers of the SDK extensions.
 */
namespace SOLNOTEC.SDK.Extension
{
	public class CPLLCSDKExtensionBase
	{
		public static double convertTemperature(double value, bool fromCentigrade, bool toCentigrade)
		{
			if (fromCentigrade == toCentigrade)
			{
				return value;
			}
			// For example, 100 in Celsius gives 100*9/5+32 = 212, and 212 in Fahrenheit gives
			// (212-32)*5/9 = 100.
			return fromCentigrade ? value * 9.0 / 5.0 + 32.0 : (value - 32.0) * 5.0 / 9.0;
		}
	}
}
