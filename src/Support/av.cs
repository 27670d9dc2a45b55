/*
 * Gives the text behind one of the code's string numbers: the number itself as invariant decimal
 * text.
 */
using System.Globalization;


namespace SOLNOTEC
	{
	//---------------------------------------------------------------------------
	public static class av
		{
		public static string mv(int n)
			{
			return n.ToString(CultureInfo.InvariantCulture);
			}
		}
	}
