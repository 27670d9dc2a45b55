/*
 * Swaps the inherited button list for an interlocked one by overriding the list factory, then
 * reads and drives that list through two members. Both members cast the inherited list to the
 * interlock type. When the cast fails, Current returns an empty string and setMode only writes its
 * console message.
 */
namespace SOLNOTEC.SDK.Device
{
    // This is a list interlock device. One button is exclusive (interlocked)
    // with all others, generally as radio / mode / cycle style UI.

    using SOLNOTEC.BaseClass;
    using SOLNOTEC.SDK.Extension;

    /// <summary>
    /// Without a count argument, the base list is built with 10 entries.
    /// </summary>
    public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
    {
        // Constructor.
        public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10) : base(owner, device, item, number)
        {
        }

        // The list factory for this class. Instantiates the interlock (mode
        // button) version of the SDK extension instead of the plain list.
        protected override CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            onConsole?.Invoke($"(device) [{_editor.Name}] {item} {number} New ListInterlock");

            // Hands the owner, the editor's coverType, the item and the number to the interlock
            // extension.
            return new CPLLCSDKExtensionUIListInterlock(_owner, _editor.coverType, 100, item, number);
        }

        // Pass-throughs to the interlock extension below. The 'as' cast
        // avoids a crash in the unlikely event the list is not an interlock.
        // Current - the item id the interlock is currently set to (empty if
        // the list is not an interlock, or nothing is set).
        public string Current => (_list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty;

        // Recall a state by mode name. See the extension for the full
        // behaviour.
        public void setMode(string mode)
        {
            // This message is written before the cast, so it appears even when no mode gets set.
            onConsole?.Invoke("(device) [" + _editor.Name + "] setMode " + mode);
            (_list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
        }
    }
}
