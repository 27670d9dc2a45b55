/*
 * Holds one button's display and behaviour values as a plain property bag, filled by the
 * CPLLCSDKUIX button factories. Strings start empty rather than null, hasAction starts true and
 * every other flag false, so a new button has an action but no navigation. ToString reports seven
 * of the fields through one encoded format string.
 */
namespace SOLNOTEC.SDK.Extension
{
	public class CPLLCSDKUIXButton
	{
		/// <summary>
		/// Zero until set.
		/// </summary>
		private int indexValue;
		private string idValue = string.Empty;
		private string iconValue = string.Empty;
		private string textValue = string.Empty;
		private string uiTextValue = string.Empty;
		private string uiFeedbackValue = string.Empty;
		private string uiMovingValue = string.Empty;
		private bool activeValue;
		/// <summary>
		/// Defaults to true, unlike every other flag.
		/// </summary>
		private bool hasActionValue = true;
		private string actionParametersValue = string.Empty;
		private bool hasNavigationValue;
		/// <summary>
		/// Empty until set; navigate in CPLLCSDKUIX leaves an empty target unchanged.
		/// </summary>
		private string navigationValue = string.Empty;
		private string navigationParametersValue = string.Empty;
		private bool noAttributesValue;
		private bool hasStatusIconValue;

		public int index
		{
			get
			{
				return indexValue;
			}
			set
			{
				indexValue = value;
			}
		}

		public string id
		{
			get
			{
				return idValue;
			}
			set
			{
				idValue = value;
			}
		}

		public string icon
		{
			get
			{
				return iconValue;
			}
			set
			{
				iconValue = value;
			}
		}

		public string text
		{
			get
			{
				return textValue;
			}
			set
			{
				textValue = value;
			}
		}

		public string uiText
		{
			get
			{
				return uiTextValue;
			}
			set
			{
				uiTextValue = value;
			}
		}

		public string uiFeedback
		{
			get
			{
				return uiFeedbackValue;
			}
			set
			{
				uiFeedbackValue = value;
			}
		}

		public string uiMoving
		{
			get
			{
				return uiMovingValue;
			}
			set
			{
				uiMovingValue = value;
			}
		}

		public bool active
		{
			get
			{
				return activeValue;
			}
			set
			{
				activeValue = value;
			}
		}

		public bool hasAction
		{
			get
			{
				return hasActionValue;
			}
			set
			{
				hasActionValue = value;
			}
		}

		public string actionParameters
		{
			get
			{
				return actionParametersValue;
			}
			set
			{
				actionParametersValue = value;
			}
		}

		public bool hasNavigation
		{
			get
			{
				return hasNavigationValue;
			}
			set
			{
				hasNavigationValue = value;
			}
		}

		public string navigation
		{
			get
			{
				return navigationValue;
			}
			set
			{
				navigationValue = value;
			}
		}

		public string navigationParameters
		{
			get
			{
				return navigationParametersValue;
			}
			set
			{
				navigationParametersValue = value;
			}
		}

		public bool noAttributes
		{
			get
			{
				return noAttributesValue;
			}
			set
			{
				noAttributesValue = value;
			}
		}

		public bool hasStatusIcon
		{
			get
			{
				return hasStatusIconValue;
			}
			set
			{
				hasStatusIconValue = value;
			}
		}

		/// <summary>
		/// Formats index, id, icon, text, active, navigation and hasAction in that order; the ui
		/// texts, parameters and other flags are left out.
		/// </summary>
		public override string ToString()
		{
			return string.Format(av.mv(1323470353), new object[] {
					this.index,
					this.id,
					this.icon,
					this.text,
					this.active,
					this.navigation,
					this.hasAction
				});
		}
	}
}
