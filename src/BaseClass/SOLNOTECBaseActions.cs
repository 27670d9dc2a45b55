/*
 * The base of an account link: the callbacks through which it reports, its identity and state, and
 * the devices it holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace SOLNOTEC.BaseClass
	{
	//---------------------------------------------------------------------------
	public class SOLNOTECBaseActions
		{
		/// <summary>
		/// Every callback starts null and is a plain field that the owner assigns.
		/// </summary>
		public Action<string>				onConsole;
		public Action<string, Exception>	onException;
		public Action<string>				onError;
		public Action						onInvalidToken;
		public Action<SOLNOTECBaseDevice>	onAdd;
		public Action<SOLNOTECBaseDevice>	onUpdate;
		public Action						onBegin;
		public Action						onEnd;

		/// <summary>
		/// 60 is also the polling value the example passes when none is given on the command line.
		/// </summary>
		public int			pollingSeconds { get; set; } = 60;
		public bool			isLinked { get; set; }
		public bool			isOnline { get; set; }
		public string		Address { get; set; } = string.Empty;
		public string		SerialNumber { get; set; } = string.Empty;
		public string		Model { get; set; } = string.Empty;
		public string		FirmwareVersion { get; set; } = string.Empty;


		/// <summary>
		/// The base link holds no devices; a derived link returns its own.
		/// </summary>
		public virtual IEnumerable<SOLNOTECBaseDevice> Children() { return Enumerable.Empty<SOLNOTECBaseDevice>(); }

		/// <summary>
		/// The class does not implement IDisposable, so this is called by name rather than through
		/// a using block.
		/// </summary>
		public virtual void Dispose() { }
		}
	}
