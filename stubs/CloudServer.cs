/*
 * Local replacement of the inverter cloud's HTTP API, serving and changing a JSON data file:
 * {"tokens":[...], "expired":[tokens answered 402], "inverters":[{"inverter":{record}, "latest":{live data}, "presets":{id:{...}},
 * "refuse":"message"}]}. Records are served as they stand; "refuse" makes preset posts fail.
 * The file is read on every request, so a change to it shows at once; an unreadable file gives 500.
 * Usage: Stubs <port> <data file>
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
	public class CloudServer : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly string dataFile;
		private readonly object fileLock = new object();

		public CloudServer(int port, string dataFile)
		{
			this.dataFile = dataFile;
			listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/v1/", port));
			listener.Start();
			new Thread(serve) { IsBackground = true }.Start();
		}

		public static void Main(string[] args)
		{
			using (new CloudServer(int.Parse(args[0]), args[1]))
			{
				Console.WriteLine("cloud on port " + args[0] + ", data " + args[1]);
				Thread.Sleep(Timeout.Infinite);
			}
		}

		public void Dispose()
		{
			listener.Close();
		}

		private void serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				int status;
				string body;
				try
				{
					lock (fileLock)
						status = answer(context.Request, out body);
				}
				catch (Exception e)
				{
					status = 500;
					body = new JObject { { "message", e.Message } }.ToString();
				}
				byte[] bytes = Encoding.UTF8.GetBytes(body);
				context.Response.StatusCode = status;
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		private int answer(HttpListenerRequest request, out string body)
		{
			JObject data = JObject.Parse(File.ReadAllText(dataFile));
			string token = (request.Headers["Authorization"] ?? string.Empty).Replace("Bearer ", string.Empty);
			body = "{}";
			if ((data["expired"] as JArray)?.Any(t => (string)t == token) == true)
				return 402;
			if (!(data["tokens"] as JArray).Any(t => (string)t == token))
				return 401;
			string[] path = request.Url.AbsolutePath.Substring("/v1/".Length).Split('/');
			JArray inverters = data["inverters"] as JArray;
			if (path.Length == 2 && path[0] == "hardware" && path[1] == "inverter")
			{
				int page = int.Parse(request.QueryString["page"] ?? "1");
				int size = int.Parse(request.QueryString["pageSize"] ?? "15");
				body = wrap(new JArray(inverters.Skip((page - 1) * size).Take(size).Select(i => new JObject { { "inverter", i["inverter"] } })));
				return 200;
			}
			JObject inverter = inverters.FirstOrDefault(i => path.Length > 1 && path[0] == "inverter" && (string)i["inverter"]["serial"] == path[1]) as JObject;
			if (inverter != null && path.Length == 4 && path[2] == "system-data" && path[3] == "latest")
			{
				body = wrap(inverter["latest"]);
				return 200;
			}
			JObject preset = path.Length == 4 && path[2] == "presets" ? inverter?["presets"]?[path[3]] as JObject : null;
			if (preset == null)
				return 404;
			if (request.HttpMethod != "POST")
			{
				body = wrap(preset);
				return 200;
			}
			if (inverter["refuse"] != null)
			{
				body = new JObject { { "data", false }, { "message", inverter["refuse"] } }.ToString();
				return 200;
			}
			using (StreamReader reader = new StreamReader(request.InputStream))
				preset.Merge(JObject.Parse(reader.ReadToEnd()));
			File.WriteAllText(dataFile, data.ToString(Formatting.Indented));
			body = wrap(true);
			return 200;
		}

		private static string wrap(JToken value)
		{
			return new JObject { { "data", value } }.ToString(Formatting.None);
		}
	}
}
