/*
 * Builds touch-panel markup as plain strings by joining encoded text fragments with concatenation
 * and string.Format. Small wrappers turn a property name into a binding, a command or a navigation
 * target, and uiAttribute drops any attribute whose value is null or empty, so callers can pass
 * optional values straight through. Header, page, group and footer helpers return opening and
 * closing pieces that callers must join in matching pairs, padding each line with a space count (3
 * for tiles and alerts, 12 for control groups, 15 for button groups by default). The button
 * factories copy device settings into CPLLCSDKUIXButton objects.
 */
using System;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
	public static class CPLLCSDKUIX
	{
		public const string cEOL = "\r\n";

		// Sub functions

		public static string uiRemoveSpaces(string input)
		{
			return input.Replace(av.mv(1323550302), string.Empty);
		}

		/// <summary>
		/// Removes every trailing lowercase 's', not only the last one; an uppercase 'S' stays.
		/// </summary>
		public static string uiSingular(string input)
		{
			return input.TrimEnd('s');
		}

		public static string bind(string property)
		{
			return av.mv(1323534859) + property + av.mv(1323534867);
		}

		public static string translate(string key)
		{
			// cleanIt removes this same prefix, undoing translate.
			return av.mv(1323468355) + key;
		}

		public static string fixedName(string name)
		{
			return av.mv(1323468363) + name;
		}

		public static string fixedBool(bool value)
		{
			return value ? av.mv(1323468382) : av.mv(1323468371);
		}

		public static string variable(string name)
		{
			return av.mv(1323468394) + name;
		}

		public static string command(string name)
		{
			return av.mv(1323468402) + name;
		}

        /// <summary>
        /// Adds the navigation prefix only when missing: null or empty, one reserved target, and
        /// anything already starting with either known prefix come back unchanged, so repeated
        /// calls never stack the prefix.
        /// </summary>
        public static string navigate(string target)
		{
			if (string.IsNullOrEmpty(target))
			{
				return target;
			}
			if (target == av.mv(1323468291) || target.StartsWith(av.mv(1323468300)) || target.StartsWith(av.mv(1323513980)))
			{
				return target;
			}
			return av.mv(1323468300) + target;
		}

		// Driver Header

		public static string uiHeader(bool home = false, bool room = true)
		{
			string homeValue = fixedBool(home);
			string roomValue = fixedBool(room);
			// The line-ending fragment is passed into each format string, so every header line
			// ends the same way.
			return av.mv(1323468312) + string.Format(av.mv(1323468431), av.mv(1323550302), av.mv(1323468046)) + string.Format(av.mv(1323468057), av.mv(1323550302), av.mv(1323468046)) + string.Format(av.mv(1323468093), av.mv(1323550302), av.mv(1323468046)) + string.Format(av.mv(1323468180), new object[] {
					av.mv(1323550302),
					homeValue,
					roomValue,
					av.mv(1323468046)
				}) + string.Format(av.mv(1323467882), av.mv(1323550302), av.mv(1323468046));
		}

		/// <summary>
		/// Flags are resolved first: home or pin turns click and tile off, and tile without click
		/// is dropped, so tile survives only with click and neither home nor pin. Example: click
		/// false, tile true gives tile false, so the tile fragment is written and the click
		/// fragment is empty. The non-short-circuit | and &amp; give the same results as || and
		/// &amp;&amp; on bools.
		/// </summary>
		public static string uiHeader(bool home = false, bool room = true, bool click = false, bool tile = false, bool pin = false)
		{
			if (home | pin)
			{
				click = false;
				tile = false;
			}
			if (!click & tile)
			{
				tile = false;
			}
			string homeValue = fixedBool(home);
			string roomValue = fixedBool(room);
			string tileValue = !tile ? av.mv(1323467778) : string.Empty;
			if (!tile && !click)
			{
				tileValue = av.mv(1323467778);
			}
			string clickValue = !click ? string.Empty : av.mv(1323467813);
			return av.mv(1323468312) + string.Format(av.mv(1323467971), av.mv(1323550302), av.mv(1323468046)) + string.Format(av.mv(1323467967), av.mv(1323550302), av.mv(1323468046)) + string.Format(av.mv(1323467619), new object[] {
					av.mv(1323550302),
					tileValue,
					clickValue,
					av.mv(1323468046)
				}) + string.Format(av.mv(1323467564), new object[] {
					av.mv(1323550302),
					homeValue,
					roomValue,
					av.mv(1323468046)
				}) + string.Format(av.mv(1323467882), av.mv(1323550302), av.mv(1323468046));
		}

		// Driver Tiles

		public static string uiTile(bool home, bool room, string icon, string status = null, string action = null, string navigation = null, string secondaryIcon = null, string altIconText = null, int indent = 3)
		{
			// Optional attributes vanish when null or empty; action is wrapped by command only
			// when present, navigation goes through navigate, and home and room through fixedBool.
			return uiBeginOfLine(av.mv(1323467652), indent) + uiAttribute(av.mv(1323483544), icon) + uiAttribute(av.mv(1323467665), altIconText) + uiAttribute(av.mv(1323550785), status) + uiAttribute(av.mv(1323541088), string.IsNullOrEmpty(action) ? null : command(action)) + uiAttribute(av.mv(1323467683), navigate(navigation)) + uiAttribute(av.mv(1323467698), secondaryIcon) + uiAttribute(av.mv(1323467334), fixedBool(home)) + uiAttribute(av.mv(1323467357), fixedBool(room)) + uiEndofLine(true);
		}

		// Driver Pages

		public static string uiPageBegin(string page, bool isDefault = false)
		{
			string defaultValue = fixedBool(isDefault);
			return string.Format(av.mv(1323467376), new object[] {
					av.mv(1323550302),
					page,
					defaultValue,
					av.mv(1323468046)
				}) + string.Format(av.mv(1323467477), av.mv(1323550302), av.mv(1323468046));
		}

		public static string uiPageSubTitle(string page)
		{
			return page + av.mv(1323508242);
		}

		public static string uiPageBegin(string page, string title, string inputParameters = null)
		{
			string begin = string.Format(av.mv(1323467500), av.mv(1323550302), page);
			// The input-parameter block is written only when inputParameters is given; the
			// subtitle comes from the page name via uiPageSubTitle.
			string input = string.IsNullOrEmpty(inputParameters) ? string.Empty : av.mv(1323467447) + inputParameters + av.mv(1323467087);
			return begin + av.mv(1323467403) + title + av.mv(1323467417) + CPLLCSDKUIX.uiPageSubTitle(page) + av.mv(1323467437) + input + av.mv(1323513990) + string.Format(av.mv(1323467477), av.mv(1323550302), av.mv(1323468046));
		}

		// Driver Page close

		public static string uiPageEnd()
		{
			return string.Format(av.mv(1323467094), av.mv(1323550302), av.mv(1323468046)) + string.Format(av.mv(1323467120), av.mv(1323550302), av.mv(1323468046));
		}

		public static string uiAlertsBegin(int indent = 3)
		{
			return new string(' ', indent) + av.mv(1323467016);
		}

		public static string uiAlertsEnd(int indent = 3)
		{
			return new string(' ', indent) + av.mv(1323467035);
		}

		// Driver Footer

		public static string uiFooter(string alerts = "")
		{
			// Without alerts a fixed fragment is written; otherwise the alerts text sits between
			// uiAlertsBegin and uiAlertsEnd at their default indent of 3.
			return string.Format(av.mv(1323467053), av.mv(1323550302), av.mv(1323468046)) + (string.IsNullOrEmpty(alerts) ? string.Format(av.mv(1323467204), av.mv(1323550302), av.mv(1323468046)) : CPLLCSDKUIX.uiAlertsBegin() + alerts + CPLLCSDKUIX.uiAlertsEnd()) + av.mv(1323467231);
		}

		/// <summary>
		/// Indent is a space count; a negative value makes new string throw
		/// ArgumentOutOfRangeException, here and in every padding helper.
		/// </summary>
		public static string uiControlGroupBegin(int indent = 12)
		{
			return new string(' ', indent) + av.mv(1323467255);
		}

		/// <summary>
		/// Adds a visibility binding to the opening element; it still needs the matching End
		/// helper.
		/// </summary>
		public static string uiControlGroupBegin(string visible, int indent = 12)
		{
			return new string(' ', indent) + av.mv(1323467148) + CPLLCSDKUIX.uiVisible(visible) + av.mv(1323513990);
		}

		public static string uiButtonGroupBegin(int indent = 15)
		{
			return new string(' ', indent) + av.mv(1323467170);
		}

		public static string uiButtonGroupBegin(string visible, int indent = 15)
		{
			return new string(' ', indent) + av.mv(1323467192) + CPLLCSDKUIX.uiVisible(visible) + av.mv(1323513990);
		}

		public static string uiButtonGroupEnd(int indent = 15)
		{
			return new string(' ', indent) + av.mv(1323466831);
		}

		public static string uiControlGroupEnd(int indent = 12)
		{
			return new string(' ', indent) + av.mv(1323466852);
		}

		public static string uiBeginOfLine(string element, int indent)
		{
			return string.Format(av.mv(1323466876), new string(' ', indent), element);
		}

		public static string uiBeginOfLine(int indent)
		{
			return new string(' ', indent);
		}

		public static string uiNewLine(int indent)
		{
			return av.mv(1323468046) + new string(' ', indent);
		}

		public static string uiEndofLine(bool close = true)
		{
			// With close false only the line ending is written.
			return (close ? av.mv(1323466769) : string.Empty) + av.mv(1323468046);
		}

		public static string uiEndElement(string element, int indent)
		{
			return new string(' ', indent) + av.mv(1323466776) + element + av.mv(1323513990);
		}

		/// <summary>
		/// Null or empty values produce no text, so callers need no checks; otherwise name,
		/// separator, value and closing fragment are joined.
		/// </summary>
		public static string uiAttribute(string name, string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}
			return name + av.mv(1323466787) + value + av.mv(1323466794);
		}

		public static string uiBound(string name, string property)
		{
			return CPLLCSDKUIX.uiAttribute(name, bind(property));
		}

		public static string uiCommand(string name, string command)
		{
			return CPLLCSDKUIX.uiAttribute(name, CPLLCSDKUIX.command(command));
		}

		public static string uiFixedBool(string name, bool value)
		{
			return CPLLCSDKUIX.uiAttribute(name, fixedBool(value));
		}

		/// <summary>
		/// Unlike uiAttribute, an empty id is still written.
		/// </summary>
		public static string uiId(string id)
		{
			return av.mv(1323466804) + id + av.mv(1323466794);
		}

		public static string uiIcon(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323483544), property);
		}

		public static string uiStatus(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323550785), property);
		}

		public static string uiStatusIcon(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323466945), property);
		}

		public static string uiLabel(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323466960), property);
		}

		public static string uiSecondaryLabel(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323466972), property);
		}

		public static string uiValue(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323558851), property);
		}

		public static string uiToggleValue(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323466995), property);
		}

		public static string uiSliderValue(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323466885), property);
		}

		public static string uiTitle(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323499272), property);
		}

		public static string uiLine1Label(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323466903), property);
		}

		public static string uiLine2Label(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323466918), property);
		}

		public static string uiLine3Label(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323466937), property);
		}

		public static string uiButtonLabel(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323470664), property);
		}

		public static string uiVisible(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323470682), property);
		}

		public static string uiEnabled(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323554311), property);
		}

		public static string uiFormat(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323470696), property);
		}

		public static string uiRadialValue(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323470714), property);
		}

		public static string uiGaugeFillColor(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323470604), property);
		}

		public static string uiErrorText(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323470627), property);
		}

		public static string uiSource(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323470643), property);
		}

		public static string uiMessageLabel(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323470654), property);
		}

		public static string uiProceedButtonLabel(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323470803), property);
		}

		public static string uiCancelButtonLabel(string property)
		{
			return CPLLCSDKUIX.uiBound(av.mv(1323470826), property);
		}

		/// <summary>
		/// Uses its own opening fragment but the same closing fragment as bind.
		/// </summary>
		public static string uiItemLabel(string subProperty)
		{
			return CPLLCSDKUIX.uiAttribute(av.mv(1323470722), av.mv(1323470738) + subProperty + av.mv(1323534867));
		}

		public static string uiAction(string command)
		{
			return CPLLCSDKUIX.uiCommand(av.mv(1323541088), command);
		}

		public static string uiButtonAction(string command)
		{
			return CPLLCSDKUIX.uiCommand(av.mv(1323497288), command);
		}

		public static string uiProceedAction(string command)
		{
			return CPLLCSDKUIX.uiCommand(av.mv(1323470749), command);
		}

		public static string uiButtonPressAction(string command)
		{
			return CPLLCSDKUIX.uiCommand(av.mv(1323470769), command);
		}
		/// <summary>
		/// The caller picks the attribute name; the value is wrapped by command like the other
		/// action helpers.
		/// </summary>
		public static string uiDNAVAction(string name, string command)
		{
			return CPLLCSDKUIX.uiCommand(name, command);
		}

		public static string uiNavigation(string target)
		{
			return CPLLCSDKUIX.uiAttribute(av.mv(1323467683), navigate(target));
		}

		public static string uiActionParameters(string parameters)
		{
			return CPLLCSDKUIX.uiAttribute(av.mv(1323470409), parameters);
		}

		public static string uiNavigationParameters(string parameters)
		{
			return CPLLCSDKUIX.uiAttribute(av.mv(1323470430), parameters);
		}

		public static string uiInputParameters(string parameters)
		{
			return CPLLCSDKUIX.uiAttribute(av.mv(1323470459), parameters);
		}

		public static string cleanIt(string input)
		{
			// Removes every occurrence of the translate prefix; a null input throws
			// NullReferenceException.
			return input.Replace(av.mv(1323468355), string.Empty);
		}

		public static CPLLCSDKUIXButton openButton(CPLLCSDKDeviceSettings settings)
		{
			// Each ui text goes through cleanIt; active follows settings.hasOpen.
			return new CPLLCSDKUIXButton() { icon = settings.iconOpen, text = settings.textOpen, uiText = CPLLCSDKUIX.cleanIt(settings.uiOpen), uiFeedback = CPLLCSDKUIX.cleanIt(settings.uiOpenFeedback), uiMoving = CPLLCSDKUIX.cleanIt(settings.uiOpening), active = settings.hasOpen };
		}

		public static CPLLCSDKUIXButton closeButton(CPLLCSDKDeviceSettings settings)
		{
			return new CPLLCSDKUIXButton() { icon = settings.iconClose, text = settings.textClose, uiText = CPLLCSDKUIX.cleanIt(settings.uiClose), uiFeedback = CPLLCSDKUIX.cleanIt(settings.uiCloseFeedback), uiMoving = CPLLCSDKUIX.cleanIt(settings.uiClosing), active = settings.hasClose };
		}

		public static CPLLCSDKUIXButton stopButton(SOLNOTECBaseDeviceOpenCloseStop device, CPLLCSDKDeviceSettings settings)
		{
			// Unlike the open and close buttons, active comes from the device's hasStop, and the
			// stop text also serves as the moving text.
			return new CPLLCSDKUIXButton() { icon = settings.iconStop, text = settings.textStop, uiText = CPLLCSDKUIX.cleanIt(settings.uiStop), uiFeedback = CPLLCSDKUIX.cleanIt(settings.uiStopFeedback), uiMoving = CPLLCSDKUIX.cleanIt(settings.uiStop), active = device.hasStop };
		}
	}
}
