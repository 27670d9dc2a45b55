/*
 * A list-button device's UI: it holds the owner, an editor with the device's name and cover type,
 * and the button list that newList builds.
 */
using System;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
	public enum SOLNOTECSensorKind
	{
		none
	}

	public class CPLLCSDKDeviceButtonList
	{
		protected Action<string> onConsole;
		protected CPLLCSDKDeviceSettings _editor;
		protected ICPLLCOwner _owner;
		protected CPLLCSDKExtensionUIButtonList _list;

		public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number)
		{
			_owner = owner;
			onConsole = owner.isTesting ? device.onConsole : null;
			_editor = new CPLLCSDKDeviceSettings { Name = device.Name };
			_list = newList(item, number);
		}

		protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number)
		{
			return new CPLLCSDKExtensionUIButtonList(_owner, item, number);
		}
	}
}
