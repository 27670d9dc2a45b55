/*
 * Shows the host one list-button device: a title, the item labels and the current item. A press
 * from the host goes to the device's setPress.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Platform.Interfaces;

namespace SOLNOTEC.SDK.Platform
{
	public class CPLLCSDKPairedButtonList : IPlatformExtension
	{
		private readonly SOLNOTECListButtonsDevice list;
		private readonly string label;
		private readonly string[] icons;
		private readonly string icon;
		private readonly Action<string> show;
		private readonly List<string[]> items;
		private int saved = -1;
		private bool disposed;

		// Each item is its label and the label shared by the list; icons, or else icon, mark the
		// buttons.
		public CPLLCSDKPairedButtonList(CPLLCSDKPlatform platform, SOLNOTECListButtonsDevice device, string label, string[] icons, string icon, int count, Action<string> display, IEnumerable<string[]> items)
		{
			list = device;
			this.label = label;
			this.icons = icons ?? new string[0];
			this.icon = icon ?? string.Empty;
			show = display;
			this.items = items.Take(count).ToList();
			Settings.uiTitle = device.Name;
			platform.onConsole?.Invoke("(buttons) " + device.ID + " " + count);
		}

		public CPLLCSDKDeviceSettings Settings { get; } = new CPLLCSDKDeviceSettings();

		public SOLNOTECBaseDevice Device => list;

		public int Count => items.Count;

		// With useSaveState the last press is shown while the device reports no current item.
		public void update()
		{
			if (disposed)
				return;
			int current = Settings.useSaveState && !list.hasCurrent ? saved : list.current;
			IEnumerable<string> buttons = items.Select((item, i) => string.Format("{0}{1}{2} {3}", i == current ? "*" : string.Empty, i + 1, i < icons.Length ? " " + icons[i] : icon, item[0]));
			show(string.Format("buttons {0} {1} {2} {3}: {4} ({5})", list.ID, Settings.uiTitle, label, list.isAvailable ? "available" : "unavailable", string.Join(", ", buttons), string.Join(" ", items.Select(item => item[1]).Distinct())));
		}

		public void press(int index)
		{
			if (disposed || !list.usePress || index < 0 || index >= items.Count)
				return;
			saved = index;
			list.setPress(index, items[index]);
		}

		public void Dispose()
		{
			disposed = true;
		}
	}
}
