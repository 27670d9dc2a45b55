/*
 * A list of buttons, each with an id made of the item name and its number (1 up), and whether it
 * is set. The interlock keeps at most one set.
 */
using System.Linq;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
	public class CPLLCSDKExtensionUIButtonList : CPLLCSDKExtensionBase
	{
		protected readonly string[] ids;
		protected readonly bool[] set;

		public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string item, int number)
		{
			ids = Enumerable.Range(1, number).Select(i => item + i).ToArray();
			set = new bool[number];
		}
	}

	public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
	{
		// At most maximum buttons.
		public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, int coverType, int maximum, string item, int number) : base(owner, item, System.Math.Min(number, maximum))
		{
		}

		public string Current
		{
			get
			{
				int index = System.Array.IndexOf(set, true);
				return index < 0 ? string.Empty : ids[index];
			}
		}

		public void setMode(string mode)
		{
			int index = System.Array.IndexOf(ids, mode);
			if (index < 0)
			{
				return;
			}
			for (int i = 0; i < set.Length; i++)
			{
				set[i] = i == index;
			}
		}
	}
}
