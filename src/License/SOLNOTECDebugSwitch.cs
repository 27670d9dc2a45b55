/*
 * Decides whether debug logging is on and keeps it in step with several sources: the atStart
 * setting, two file flags watched after Start, and an optional alsoOn callback polled on a timer.
 * Each source leads to update, which combines them under a lock, prints the new state, starts
 * logging when it turns on and then raises onChanged. Start must run after the callbacks are
 * assigned, because it wires the flags and creates the poller only when alsoOn is set. Dispose
 * stops the poller, flags and logger, and after it, polls and updates do nothing.
 */
using Crestron.SimplSharp;

using System;
using System.Reflection;

using SOLNOTEC.Support;


namespace SOLNOTEC.License
	{
	//---------------------------------------------------------------------------
	public class SOLNOTECDebugSwitch: IDisposable
		{
		public Action<bool>				onChanged;
		public Action<string, Exception>	onException;
		public Action<string>			onConsole;
		/// <summary>
		/// Must be assigned before Start; if it is null then, no poller is created and it is never
		/// consulted.
		/// </summary>
		public Func<bool>				alsoOn;

		SOLNOTECLogger						logger = new SOLNOTECLogger();
		bool							on;
		string							version = av.mv(1323554732);
		Assembly						assembly;
		string							module;
		bool							atStart;
		SOLNOTECFileFlag					driverFlag;
		SOLNOTECFileFlag					allFlag;
		SOLNOTECPolling					polling;
		bool							alsoOnState;
		bool							disposed;
		readonly object					sync = new object();


		//-----------------------------------------------------------------------
		public SOLNOTECDebugSwitch(Assembly assembly, string module, bool atStart)
			{
			this.assembly = assembly;
			this.module = module;
			this.atStart = atStart;
			// With atStart, logging begins in the constructor, before Start has read the version.
			isOn = atStart;

			if (isOn)
				startLogging();
			}


		public SOLNOTECLogger		Logger { 	get { return logger; }
											private set { logger = value; } }

		public bool				isOn {		get { return on; }
											private set { on = value; } }

		public string			driverVersion {
									get { return version; }
									private set { version = value; } }


		//-----------------------------------------------------------------------
		public void Dispose()
			{
			onConsole?.Invoke(av.mv(1323554114));
			// disposed is set under sync before teardown, so a poll or flag change arriving meanwhile
			// returns early, and an update already inside the lock ends before the logger stops.
			lock (sync)
				disposed = true;

			polling?.Dispose();
			driverFlag?.Dispose();
			allFlag?.Dispose();
			Logger?.Stop();
			}


		//-----------------------------------------------------------------------
		public void Start()
			{
			string	name = assembly.GetName().Name;

			driverVersion = SOLNOTECLicenseFiles.driverVersion(assembly);

			// An empty version falls back to the same placeholder the field starts with.
			if (driverVersion == string.Empty)
				driverVersion = av.mv(1323554732);

			onConsole?.Invoke(av.mv(1323554147) + name);

			if (atStart)
				CrestronConsole.PrintLine(module + av.mv(1323550302) + driverVersion + av.mv(1323554083));

			driverFlag = new SOLNOTECFileFlag(av.mv(1323554103), name);
			// One flag is named after this assembly and the other uses a fixed name, and either
			// one set is enough to turn logging on.
			allFlag = new SOLNOTECFileFlag(av.mv(1323554103), av.mv(1323554271));

			foreach (SOLNOTECFileFlag flag in new[] { driverFlag, allFlag })
				{
				flag.onException = flagException;
				flag.onChanged = flagChanged;
				flag.Start();
				}

			if (alsoOn == null)
				return;

			polling = new SOLNOTECPolling();
			polling.lowPriority = false;
			polling.onException = pollingException;
			polling.onTimedout = pollAlsoOn;
			polling.Start(30);

			// Polls once at once, so a callback that is already true takes effect without waiting
			// for the timer.
			pollAlsoOn();
			}


		//-----------------------------------------------------------------------
		void pollAlsoOn()
			{
			if (disposed)
				return;

			bool	alsoOnNow = false;

			try
				{
				// An exception from the callback is reported and treated as false.
				alsoOnNow = alsoOn?.Invoke() ?? false;
				}
			catch (Exception e)
				{
				onException?.Invoke(av.mv(1323554281), e);
				}

			// Only a change in the callback's result calls update, so a steady result causes no
			// work.
			if (alsoOnNow == alsoOnState)
				return;

			alsoOnState = alsoOnNow;
			update();
			}


		//-----------------------------------------------------------------------
		public void Log(string message)
			{
			Logger.Log(message);
			}


		//-----------------------------------------------------------------------
		void update()
			{
			onConsole?.Invoke(av.mv(1323554183));

			bool	shouldBeOn;

			lock (sync)
				{
				if (disposed)
					return;

				// atStart keeps the result true for good; otherwise any one source is enough.
				shouldBeOn = atStart ||
					alsoOnState ||
					(driverFlag?.isSet ?? false) ||
					(allFlag?.isSet ?? false);

				if (shouldBeOn == isOn)
					return;

				CrestronConsole.PrintLine(module + av.mv(1323550302) +
										  driverVersion + av.mv(1323554213) +
										  (shouldBeOn ? av.mv(1323550365) : av.mv(1323550355)));

				isOn = shouldBeOn;

				if (shouldBeOn)
					startLogging();
				}

			// Raised after the lock is released, so handlers do not run while sync is held.
			onChanged?.Invoke(shouldBeOn);
			}


		//-----------------------------------------------------------------------
		void startLogging()
			{
			Logger.Start();

			// display is attached only when no handler is set yet, so one assigned elsewhere is
			// kept.
			if (Logger.displayMessage == null)
				Logger.displayMessage = display;
			}


		//-----------------------------------------------------------------------
		void flagException(string message, Exception exception)
			{ onException?.Invoke(message, exception); }


		//-----------------------------------------------------------------------
		void flagChanged(bool set)
			{
			update();
			}


		//-----------------------------------------------------------------------
		void pollingException(string message, Exception exception)
			{ onException?.Invoke(message, exception); }


		//-----------------------------------------------------------------------
		void display(string message) { CrestronConsole.PrintLine(module + av.mv(1323550302) + message); }
		}
	}
