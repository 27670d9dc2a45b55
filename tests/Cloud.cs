/*
 * Starts the local cloud replacement on a free port with a copy of the shipped data file, and
 * points the driver's settings file at it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GivEnergy.Tests
{
	public sealed class Cloud : IDisposable
	{
		public readonly string File = Path.GetTempFileName();
		public readonly string Host;
		private readonly Stubs.CloudServer server;

		public Cloud()
		{
			// Binding port 0 lets the system pick a free port, which is read and released for the
			// server to take.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Host = "http://127.0.0.1:" + port + "/v1/";
			// Filled before the server starts, so its first request can parse the file.
			Reset();
			server = new Stubs.CloudServer(port, File);
			string driver = Path.GetDirectoryName(typeof(SOLNOTEC.SDK.GivEnergy.Platform.Platform).Assembly.Location);
			// A settings file beside the driver's assembly carries Host, so the driver's requests
			// reach this server.
			System.IO.File.WriteAllText(Path.Combine(driver, "1323470578.settings"), "1323469677=" + Host + "\n");
		}

		public JObject Data => JObject.Parse(System.IO.File.ReadAllText(File));

		public JObject Inverter(int index) => (JObject)Data["inverters"][index];

		public void Reset()
		{
			System.IO.File.Copy("cloud-data.json", File, true);
		}

		public void Edit(Action<JObject> change)
		{
			JObject data = Data;
			change(data);
			System.IO.File.WriteAllText(File, data.ToString());
		}

		public static void WaitFor(Func<bool> condition)
		{
			// Checks up to 100 times, 100 ms apart (about 10 seconds), then fails if the condition
			// is still false.
			for (int i = 0; i < 100 && !condition(); i++)
				Thread.Sleep(100);
			Assert.True(condition());
		}

		public void Dispose()
		{
			server.Dispose();
		}
	}

	[CollectionDefinition("cloud")]
	public class CloudCollection : ICollectionFixture<Cloud>
	{
	}
}
