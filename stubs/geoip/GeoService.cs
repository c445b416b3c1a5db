// Stand-in for the public IP geolocation web service: an HTTP server on 127.0.0.1 answering
// GET /v3/ip-city/?key=K&ip=A&format=json from the address ranges in ranges.tsv beside it.
// Start: dotnet run --project stubs/geoip -- PORT
namespace GeoIp
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Text;
	using System.Text.Json;
	using System.Threading;
	using System.Threading.Tasks;

	public static class GeoService
	{
		private static readonly string[] fields = { "countryCode", "countryName", "regionName", "cityName", "zipCode", "latitude", "longitude", "timeZone" };

		public static void Main(string[] args)
		{
			using HttpListener listener = Start(int.Parse(args[0]));
			Console.WriteLine("Geolocation stand-in on http://127.0.0.1:" + args[0] + " (Ctrl+C stops it).");
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Starts answering on 127.0.0.1 at the port; stop it with the listener it gives.
		/// </summary>
		public static HttpListener Start(int port)
		{
			List<string[]> table = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "ranges.tsv"))
				.Where(l => l.Length > 0 && l[0] != '#').Select(l => l.Split('\t')).ToList();
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Task.Run(async () =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext context = await listener.GetContextAsync();
					bool known = context.Request.Url.AbsolutePath.TrimEnd('/').EndsWith("/v3/ip-city");
					byte[] body = Encoding.UTF8.GetBytes(known ? JsonSerializer.Serialize(Lookup(context.Request.QueryString["key"], context.Request.QueryString["ip"], table)) : "Not found");
					context.Response.StatusCode = known ? 200 : 404;
					context.Response.ContentType = "application/json";
					await context.Response.OutputStream.WriteAsync(body);
					context.Response.Close();
				}
			});
			return listener;
		}

		/// <summary>
		/// The location of the address: "ERROR" for an empty key or an address that doesn't parse,
		/// "-" fields for one outside the table.
		/// </summary>
		public static Dictionary<string, string> Lookup(string key, string ip, List<string[]> table)
		{
			var answer = new Dictionary<string, string> { ["statusCode"] = "OK", ["statusMessage"] = string.Empty, ["ipAddress"] = ip ?? string.Empty };
			bool parsed = IPAddress.TryParse(ip, out IPAddress address);
			string error = string.IsNullOrEmpty(key) ? "Invalid API key." : !parsed ? "Invalid IP address." : null;
			string[] row = error == null ? table.FirstOrDefault(r => InRange(address, r[0])) : null;
			if (error != null)
			{
				answer["statusCode"] = "ERROR";
				answer["statusMessage"] = error;
			}
			for (int i = 0; i < fields.Length; i++)
			{
				answer[fields[i]] = error != null ? string.Empty : row?[i + 1] ?? "-";
			}
			return answer;
		}

		private static bool InRange(IPAddress address, string network)
		{
			string[] parts = network.Split('/');
			byte[] a = address.MapToIPv4().GetAddressBytes();
			byte[] n = IPAddress.Parse(parts[0]).GetAddressBytes();
			int bits = int.Parse(parts[1]);
			for (int i = 0; i < 4; i++)
			{
				int mask = bits >= 8 * (i + 1) ? 0xFF : bits <= 8 * i ? 0 : (0xFF << (8 - (bits - 8 * i))) & 0xFF;
				if ((a[i] & mask) != (n[i] & mask))
				{
					return false;
				}
			}
			return address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork || address.IsIPv4MappedToIPv6;
		}
	}
}
