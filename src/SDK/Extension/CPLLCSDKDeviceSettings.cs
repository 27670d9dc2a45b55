/*
 * The settings of one device's UI: its name and cover type, whether it keeps a saved state, its
 * title, and the icon, text and ui texts of its open, close and stop buttons.
 */
namespace SOLNOTEC.SDK.Extension
{
	public class CPLLCSDKDeviceSettings
	{
		public string Name = string.Empty;
		public int coverType;
		public bool useSaveState;
		public string uiTitle = string.Empty;
		public string iconOpen = string.Empty, textOpen = string.Empty, uiOpen = string.Empty, uiOpenFeedback = string.Empty, uiOpening = string.Empty;
		public bool hasOpen;
		public string iconClose = string.Empty, textClose = string.Empty, uiClose = string.Empty, uiCloseFeedback = string.Empty, uiClosing = string.Empty;
		public bool hasClose;
		public string iconStop = string.Empty, textStop = string.Empty, uiStop = string.Empty, uiStopFeedback = string.Empty;
	}
}
