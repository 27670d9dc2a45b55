/*
 * Drives a SOLNOTECGivEnergy account against the local cloud replacement. Each test restores the
 * shipped data, links, and edits the data file to change what the cloud answers. It then calls
 * pollingUpdate itself and checks sensors, mode buttons, errors and the devices passed to
 * onUpdate. Each test disposes the account so its polling stops.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using Xunit;

namespace GivEnergy.Tests
{
	/// <summary>
	/// Shares one Cloud with PlatformTests, and xUnit runs the classes of a collection one after
	/// another, so no two tests edit the data file at once.
	/// </summary>
	[Collection("cloud")]
	public class AccountTests
	{
		private readonly Cloud cloud;
		private readonly SOLNOTECGivEnergy account = new SOLNOTECGivEnergy { pollingSeconds = 3600 };
		private readonly List<SOLNOTECBaseDevice> updates = new List<SOLNOTECBaseDevice>();
		private readonly List<string> errors = new List<string>();

		public AccountTests(Cloud cloud)
		{
			this.cloud = cloud;
			cloud.Reset();
			// Locked, as is the clear in the polling test, because timed polls can report from a
			// thread other than the test's.
			account.onUpdate = d => { lock (updates) updates.Add(d); };
			account.onError = errors.Add;
		}

		private GivEnergyInverter first => account.Inverters[0];

		private bool link(string key = "demo-key")
		{
			bool linked = account.Link(key, cloud.Host);
			updates.Clear();
			return linked;
		}

		[Fact]
		public void Poll_reads_changed_data_and_splits_grid_by_sign()
		{
			Assert.True(link());
			Assert.Equal(350, first.GridImport.powerMeter.power);
			// The shipped data gives GridImport 350; after these two values are written and one
			// poll runs, Solar must show 3000, GridExport 500 and GridImport 0.
			cloud.Edit(d => { d["inverters"][0]["latest"]["1323550809"]["1323550821"] = 3000; d["inverters"][0]["latest"]["1323550833"]["1323550821"] = 500; });
			account.pollingUpdate();
			Assert.Equal(3000, first.Solar.powerMeter.power);
			Assert.Equal(0, first.GridImport.powerMeter.power);
			Assert.Equal(500, first.GridExport.powerMeter.power);
			Assert.Contains(first.GridExport, updates);
			account.Dispose();
		}

		[Fact]
		public void Mode_press_is_read_back_and_a_refused_post_reports_its_message()
		{
			link();
			first.Pause.setPress(3, null);
			account.pollingUpdate();
			Assert.Equal(3, (int)cloud.Inverter(0)["presets"]["1323554584"]["1323554426"]);
			Assert.Equal(3, first.Pause.current);

			// With refuse set, the stub answers the post with data false and this message and
			// stores nothing, so current stays 3 while Pause is still reported.
			cloud.Edit(d => d["inverters"][0]["refuse"] = "Busy");
			updates.Clear();
			first.Pause.setPress(1, null);
			Assert.Contains(errors, e => e.EndsWith(" - Busy"));
			Assert.Contains(first.Pause, updates);
			Assert.Equal(3, first.Pause.current);
			account.Dispose();
		}

		[Fact]
		public void Polling_updates_until_Dispose_and_not_after()
		{
			account.pollingSeconds = 1;
			link();
			cloud.Edit(d => d["inverters"][0]["latest"]["1323550842"] = 1234);
			Cloud.WaitFor(() => first.HouseUse.powerMeter.power == 1234);
			account.Dispose();
			lock (updates) updates.Clear();
			cloud.Edit(d => d["inverters"][0]["latest"]["1323550842"] = 99);
			// 2.5 seconds spans more than two 1 second intervals, so a poll running after Dispose
			// would have added an update and set 99.
			Thread.Sleep(2500);
			Assert.Empty(updates);
			Assert.Equal(1234, first.HouseUse.powerMeter.power);
		}

		[Fact]
		public void Three_failed_polls_mark_devices_unavailable_until_a_good_one()
		{
			link();
			// Unparsable data makes every request fail with 500; two failed polls leave sensors
			// available, the third marks them unavailable, and one good poll restores them.
			System.IO.File.WriteAllText(cloud.File, "not json");
			account.pollingUpdate();
			account.pollingUpdate();
			Assert.True(first.Solar.isAvailable);
			account.pollingUpdate();
			Assert.False(first.Solar.isAvailable);
			cloud.Reset();
			account.pollingUpdate();
			Assert.True(first.Solar.isAvailable);
			account.Dispose();
		}

		[Fact]
		public void Payment_required_warns_once()
		{
			cloud.Edit(d => d["expired"] = new JArray("old-key"));
			Assert.False(link("old-key"));
			account.pollingUpdate();
			Assert.Single(errors, e => e.Contains("402"));
			account.Dispose();
		}

		[Fact]
		public void Paging_stops_on_a_short_page()
		{
			// The two shipped inverters plus 49 copies make 51. For two page requests to fetch all
			// 51 and stop on a short page, a page must hold 26 to 51 (with 50, page 1 gives 50 and
			// page 2 gives 1).
			cloud.Edit(d =>
			{
				JArray inverters = (JArray)d["inverters"];
				for (int i = 0; i < 49; i++)
				{
					JToken copy = inverters[1].DeepClone();
					copy["inverter"]["serial"] = "SX" + i;
					inverters.Add(copy);
				}
			});
			List<string> pages = new List<string>();
			account.setConsole(line => { if (line.Contains("hardware/inverter?page")) lock (pages) pages.Add(line); });
			link();
			Assert.Equal(51, account.Inverters.Count);
			Assert.Equal(2, pages.Count(p => p.StartsWith("request()")));
			account.Dispose();
		}

		[Fact]
		public void Only_a_second_inverter_appends_the_serial_to_names()
		{
			cloud.Edit(d => ((JArray)d["inverters"]).RemoveAt(1));
			link();
			Assert.Equal("1323550732", first.Solar.Name);
			account.Dispose();
			cloud.Reset();
			SOLNOTECGivEnergy two = new SOLNOTECGivEnergy { pollingSeconds = 3600 };
			two.Link("demo-key", cloud.Host);
			Assert.Equal("13235507321323550302SA2214A001", two.Inverters[0].Solar.Name);
			two.Dispose();
		}

		[Fact]
		public void Battery_sensor_needs_battery_data_and_its_level_is_rounded_and_clamped()
		{
			link();
			GivEnergyInverter second = account.Inverters[1];
			Assert.Null(second.Battery);
			// The second inverter starts without this battery data; adding it creates the sensor
			// on the next poll, and 101.6 must show as 100 and -3 as 0.
			cloud.Edit(d => d["inverters"][1]["latest"]["1323550857"] = new JObject { { "1323550871", 101.6 } });
			account.pollingUpdate();
			Assert.Equal(100, second.Battery.batteryLevel);
			cloud.Edit(d => d["inverters"][1]["latest"]["1323550857"]["1323550871"] = -3);
			account.pollingUpdate();
			Assert.Equal(0, second.Battery.batteryLevel);
			account.Dispose();
		}
	}
}
