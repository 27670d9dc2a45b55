/*
 * The base of a driver platform that the host creates. It holds the settings, receives the host's
 * apply steps and hands them to the driver, runs links in the background, pairs devices with their
 * extensions and keeps the debug switch that decides whether the driver logs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Platform.Interfaces;

namespace SOLNOTEC.SDK.Platform
{
	public class CPLLCSDKPlatform : ICPLLCOwner
	{
		/// <summary>
		/// This is null unless the debug switch is on, and handleDebug can replace it at any time,
		/// so read it with ?.Invoke at each use. Paired extensions read it once, when they are
		/// built.
		/// </summary>
		public Action<string> onConsole;

		private readonly DriverControllerCreationArgs host;
		private readonly string name;
		private readonly CPLLCSDKPlatformSettings settings = new CPLLCSDKPlatformSettings();
		private readonly List<string> pending = new List<string>();
		/// <summary>
		/// Every access takes the lock, because the host thread, background link tasks and updates
		/// all reach this dictionary.
		/// </summary>
		private readonly Dictionary<string, IPlatformExtension> paired = new Dictionary<string, IPlatformExtension>();
		private readonly SOLNOTECDebugSwitch debug;
		/// <summary>
		/// This stays null until a derived class calls useApply. Until then, an apply from the host
		/// only updates the settings.
		/// </summary>
		private Action<DataDrivenConfigurationController.ApplyConfigurationAction, string> applied;

		protected CPLLCSDKPlatform(DriverControllerCreationArgs args, DriverImplementationResources resources, SOLNOTECBaseDevice info, string name, string module)
		{
			host = args;
			this.name = name;
			display(name + " " + info.Name + " " + info.URL);
			// The host's apply steps are wired here, before the derived constructor runs.
			host.Configuration.onApply = apply;
			debug = new SOLNOTECDebugSwitch(GetType().Assembly, module, false);
			// The handlers are assigned before Start, so a change reported from Start on finds
			// them set.
			debug.onChanged = on => handleDebug();
			debug.onException = onException;
			debug.Start();
		}

		public string linkedKey { get; set; }

		public bool isTesting => debug.isOn;

		// The paired extensions by device ID, as the host sees them.
		public IReadOnlyDictionary<string, IPlatformExtension> Paired
		{
			get
			{
				// A copy is returned, so callers such as the example can enumerate it while
				// pairing changes the original.
				lock (paired)
					return new Dictionary<string, IPlatformExtension>(paired);
			}
		}

		public virtual void Dispose()
		{
			debug.Dispose();
			// Each extension is disposed and the dictionary cleared, so a later onUpdate finds
			// nothing to refresh.
			lock (paired)
			{
				foreach (IPlatformExtension extension in paired.Values)
					extension.Dispose();
				paired.Clear();
			}
		}

		protected virtual void handleDebug()
		{
			// While debug is on, log lines go to debug.Log; while it is off, onConsole is null and
			// every ?.Invoke call is skipped.
			onConsole = debug.isOn ? debug.Log : null;
		}

		/// <summary>
		/// This is called after the old extension has been disposed and the fresh one stored. The
		/// base does nothing.
		/// </summary>
		protected virtual void onPairedAgain(IPlatformExtension old, IPlatformExtension fresh, SOLNOTECBaseDevice device)
		{
		}

		public void onException(string message, Exception e)
		{
			display(name + " exception " + message + ": " + e.Message);
		}

		public void onError(string message)
		{
			display(name + " error " + message);
		}

		public void onUpdate(SOLNOTECBaseDevice device)
		{
			IPlatformExtension extension;
			// An unknown ID does nothing. update runs outside the lock, so a slow display does not
			// hold it.
			lock (paired)
				paired.TryGetValue(device.ID, out extension);
			extension?.update();
		}

		public void display(string text)
		{
			// Text is dropped when the host gives no Display.
			host.Display?.Invoke(text);
		}

		// settings

		protected void useApply(Action<DataDrivenConfigurationController.ApplyConfigurationAction, string> apply)
		{
			applied = apply;
		}

		private void apply(DataDrivenConfigurationController.ApplyConfigurationAction action, string configuration)
		{
			// The settings are stored first, so the derived handler reads the new values.
			settings.apply(configuration);
			applied?.Invoke(action, configuration);
		}

		protected void beginPlatform(bool clear)
		{
			if (clear)
				host.Configuration.Errors.Clear();
		}

		protected void endPlatform()
		{
			display(name + " settings " + string.Join(", ", settings.errorKeys));
		}

		protected CPLLCSDKPlatformSettings platformSettings()
		{
			return settings;
		}

		// The keys of links still running.
		protected ICollection pendingLinks()
		{
			lock (pending)
				return pending.ToArray();
		}

		protected bool isLinkStep(DataDrivenConfigurationController.ApplyConfigurationAction action, string configuration)
		{
			// Only an Apply step with non-empty text counts as a link step.
			return action == DataDrivenConfigurationController.ApplyConfigurationAction.Apply && !string.IsNullOrEmpty(configuration);
		}

		// link

		protected void invalidToken()
		{
			// The keys come from errorsOn. Without that call the list is empty and only onError
			// reports the problem.
			foreach (string key in settings.errorKeys)
				host.Configuration.Errors[key] = settings.errorText;
			onError(settings.errorText + " " + string.Join(", ", settings.errorKeys));
		}

		protected void linkInBackground(string key, Action work)
		{
			// linkedKey is set, and earlier errors are cleared, on the caller's thread before the
			// task starts.
			linkedKey = key;
			foreach (string setting in settings.errorKeys)
				host.Configuration.Errors.Remove(setting);
			lock (pending)
				pending.Add(key);
			// An exception from work is reported, and the key is removed in every case.
			Task.Run(() =>
			{
				try
				{
					work();
				}
				catch (Exception e)
				{
					onException("linkInBackground", e);
				}
				finally
				{
					lock (pending)
						pending.Remove(key);
				}
			});
		}

		protected void linkBegun()
		{
			display(name + " linking");
		}

		protected void linkEnded()
		{
			display(name + " linked");
		}

		// pairing

		// Hands the extensions what the host is shown.
		protected Action<string> hostDisplay()
		{
			return display;
		}

		protected bool filterPairedDevice(SOLNOTECBaseDevice device)
		{
			// This is true only if this same object is paired under its ID; a different object
			// with an equal ID gives false.
			lock (paired)
				return paired.TryGetValue(device.ID, out IPlatformExtension extension) && extension.Device == device;
		}

		protected void pairDevice(SOLNOTECBaseDevice device, Func<IPlatformExtension> create)
		{
			// create runs outside the lock. A null result leaves any existing pairing untouched.
			IPlatformExtension fresh = create();
			if (fresh == null)
				return;
			IPlatformExtension old;
			lock (paired)
			{
				paired.TryGetValue(device.ID, out old);
				// The old extension is swapped for the fresh one in a single locked step, so
				// onUpdate finds one or the other, never none.
				paired[device.ID] = fresh;
			}
			display(name + " paired " + device.ID + " " + device.Name);
			if (old != null)
			{
				old.Dispose();
				onPairedAgain(old, fresh, device);
			}
			// The new extension is refreshed at once, so the host sees its state without waiting
			// for a device update.
			fresh.update();
		}
	}
}
