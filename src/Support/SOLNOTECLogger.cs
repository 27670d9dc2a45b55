/*
 * Hands log lines to displayMessage while started.
 */
using System;


namespace SOLNOTEC.Support
	{
	//---------------------------------------------------------------------------
	public class SOLNOTECLogger
		{
		public Action<string>	displayMessage;

		/// <summary>
		/// This is volatile, so a Start or Stop on one thread is seen by Log on another.
		/// </summary>
		volatile bool			started;


		public void Start() { started = true; }

		public void Stop() { started = false; }


		//-----------------------------------------------------------------------
		public void Log(string message)
			{
			// Lines logged before Start or after Stop are dropped, not kept.
			if (started)
				displayMessage?.Invoke(message);
			}
		}
	}
