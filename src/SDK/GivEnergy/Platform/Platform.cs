/*
 * Connects the controller to the cloud account through one link object. The constructor declares
 * the settings (an API-key string, a polling interval and native sensors), wires the link object's
 * callbacks to the platform and registers applyConfiguration. Each applied link step compares key
 * and interval with the last link and, when they differ or the last login was refused, checks the
 * key and starts linkAccount in the background. Reported devices arrive through addDevice, which
 * updates paired ones and pairs new ones via createExtension; the volatile isDisposed flag makes
 * late callbacks stop once Dispose has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Platform;
using SOLNOTEC.SDK.Platform.Interfaces;

namespace SOLNOTEC.SDK.GivEnergy.Platform
{
	public class Platform : CPLLCSDKPlatform
	{
		/// <summary>
		/// Written by Dispose and read by linkAccount, addDevice and linkDone; volatile keeps each
		/// read current.
		/// </summary>
		private volatile bool isDisposed;
		private readonly SOLNOTEC.Devices.SOLNOTECGivEnergy givEnergy = new SOLNOTEC.Devices.SOLNOTECGivEnergy();
		private string linkParameter = string.Empty;
		private static SOLNOTECBaseDevice platformInfo = new SOLNOTECBaseDevice() { Name = av.mv(1323470502), URL = av.mv(1323470519) };

		public Platform(DriverControllerCreationArgs args, DriverImplementationResources resources)
			: base(args, resources, platformInfo, av.mv(1323470554), av.mv(1323470578))
		{
			try
			{
				this.definePlatform();
				this.setupLink();
				this.useApply(this.applyConfiguration);
			}
			catch (Exception ex)
			{
				this.onException(av.mv(1323470466), ex);
			}
		}

		// SDK

		public override void Dispose()
		{
			this.onConsole?.Invoke(av.mv(1323470187));
			// Set before the link object is disposed, so callbacks raised during disposal already
			// see it.
			this.isDisposed = true;
			this.givEnergy.Dispose();
			base.Dispose();
		}

		protected override void handleDebug()
		{
			this.onConsole?.Invoke(av.mv(1323470091));
			base.handleDebug();
			// The link object keeps its own console delegate, so it gets the current one again
			// after the base class applies the debug change.
			this.givEnergy.setConsole(this.onConsole);
		}

		private void definePlatform()
		{
			this.onConsole?.Invoke(av.mv(1323470127));
			this.beginPlatform(true);
			this.platformSettings().addString(av.mv(1323470299), av.mv(1323470318), av.mv(1323470216), string.Empty, true, true);
			this.platformSettings().addPollingSeconds(60, 30, 3600, av.mv(1323469952), null);
			this.platformSettings().addNativeSensors();
			// Errors attach to the API-key setting, named by the same encoded key passed to
			// addString.
			this.platformSettings().errorsOn(av.mv(1323534592), new string[1] {
				av.mv(1323470299)
				});
			this.endPlatform();
		}

		private void setupLink()
		{
			this.onConsole?.Invoke(av.mv(1323469632));
			SOLNOTEC.Support.FillIns fillIns = new SOLNOTEC.Support.FillIns(Assembly.GetExecutingAssembly(), av.mv(1323470578));
			this.linkParameter = fillIns.getParameter(av.mv(1323469677), string.Empty);
			this.givEnergy.onException = this.onException;
			this.givEnergy.onError = this.onError;
			this.givEnergy.onInvalidToken = this.invalidTokenReported;
			this.givEnergy.onAdd = this.addDevice;
			this.givEnergy.onUpdate = this.onUpdate;
			this.givEnergy.onBegin = this.linkBegun;
			this.givEnergy.onEnd = this.linkDone;
			this.givEnergy.setConsole(this.onConsole);
		}

		private void applyConfiguration(DataDrivenConfigurationController.ApplyConfigurationAction applyAction, string configuration)
		{
			this.onConsole?.Invoke(string.Format(av.mv(1323469686), av.mv(1323470554), applyAction, configuration));
			// Acts only on a link step and only while pendingLinks() is empty.
			if (this.isLinkStep(applyAction, configuration) && this.pendingLinks().Count == 0)
			{
				string apiKey = (this.platformSettings().getString(av.mv(1323470299)) ?? string.Empty).Trim();
				int seconds = this.platformSettings().getPollingSeconds(null);
				// The key combines API key and polling seconds, so changing either relinks; an
				// unchanged key relinks only after a refused login.
				string key = string.Format(av.mv(1323506781), apiKey, seconds);
				if (key != this.linkedKey || this.givEnergy.wasRefused)
				{
					// An empty key counts as a failed login without calling checkLogin. false ends
					// in invalidToken with no link; null reports an error but still links; true
					// links.
					bool? login = apiKey == string.Empty ? false : this.givEnergy.checkLogin(apiKey, this.linkParameter);
					if (login == false)
					{
						this.invalidToken();
						return;
					}
					if (!login.HasValue)
						this.onError(av.mv(1323469593));
					this.linkInBackground(key, () => this.linkAccount(apiKey, seconds));
				}
			}
		}

		private void linkAccount(string apiKey, int seconds)
		{
			this.onConsole?.Invoke(string.Format(av.mv(1323469802), av.mv(1323470554), seconds));
			// Disposal may come before the background work starts; after Link returns the flag is
			// checked again, and if it is set the link object is disposed here too.
			if (this.isDisposed)
				return;
			try
			{
				this.givEnergy.pollingSeconds = seconds;
				this.givEnergy.Link(apiKey, this.linkParameter);
				if (!this.isDisposed)
					return;
				this.givEnergy.Dispose();
			}
			catch (Exception ex)
			{
				this.onException(av.mv(1323469702), ex);
			}
		}

		private void addDevice(SOLNOTECBaseDevice device)
		{
			this.onConsole?.Invoke(av.mv(1323469740) + device.ID + av.mv(1323556252) + device.Name);
			try
			{
				if (this.isDisposed)
				{
					return;
				}
				// Paired devices are updated, not paired again; for new ones the lambda lets
				// pairDevice call createExtension.
				if (this.filterPairedDevice(device))
				{
					this.onUpdate(device);
				}
				else
				{
					this.pairDevice(device, () => this.createExtension(device));
				}
			}
			catch (Exception ex)
			{
				this.onException(av.mv(1323469393), ex);
			}
		}

		private IPlatformExtension createExtension(SOLNOTECBaseDevice device)
		{
			this.onConsole?.Invoke(av.mv(1323469427) + device.ID);
			switch (device)
			{
				case SOLNOTEC.Devices.GivEnergySensor sensor:
					return new CPLLCSDKPairedSensor(this, sensor, this.hostDisplay(), SOLNOTEC.SDK.Device.SOLNOTECSensorKind.none, null, null, null, null, null, null, null);

				case SOLNOTEC.Devices.GivEnergyMode givEnergyMode:
					// Preset picks one label shared by every item and the list kind; the button
					// count equals the item count.
					string label = givEnergyMode.Preset == av.mv(1323551339) ? av.mv(1323469329) : av.mv(1323529422);
					List<string[]> list = givEnergyMode.Items.Select(a => new string[2] { a, label }).ToList();
					CPLLCSDKPairedButtonList buttonList = new CPLLCSDKPairedButtonList(this, givEnergyMode, givEnergyMode.Preset == av.mv(1323551339) ? av.mv(1323554683) : av.mv(1323554663), null, null, list.Count, this.hostDisplay(), list);
					buttonList.Settings.useSaveState = false;
					buttonList.Settings.uiTitle = givEnergyMode.Name;
					return buttonList;
				// Any other device type gets null.
				default:
					return null;
			}
		}

		protected override void onPairedAgain(IPlatformExtension old, IPlatformExtension fresh, SOLNOTECBaseDevice device)
		{
			this.onConsole?.Invoke(av.mv(1323469341) + device.ID);
			// Only a fresh button list for a mode device gets its title reset from the device
			// name.
			if (!(fresh is CPLLCSDKPairedButtonList sdkPairedButtonList) || !(device is SOLNOTEC.Devices.GivEnergyMode))
				return;
			sdkPairedButtonList.Settings.uiTitle = device.Name;
		}

		/// <summary>
		/// Only logs; invalidToken is called from applyConfiguration.
		/// </summary>
		private void invalidTokenReported()
		{
			this.onConsole?.Invoke(av.mv(1323469506));
		}

		private void linkDone()
		{
			// After Dispose the end of a link is ignored, so linkEnded never runs on a disposed
			// platform.
			if (this.isDisposed)
				return;
			this.linkEnded();
		}
	}
}
