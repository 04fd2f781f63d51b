// Stand-in for the game's servers (time, cross-promotion list, more-games list and images, push topics, coupon check): an HttpListener on a free loopback port answering from the files in data/ (the coupons redeemed are kept under the data folder).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

namespace StandIn.Servers
{
	public static class ServerStandIn
	{
		static HttpListener s_listener;
		static string s_url;

		// Starts the servers and returns their base URL (http://host:port).
		public static string start()
		{
			if (s_listener != null) return s_url;
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			s_url = "http://" + IPAddress.Loopback + ":" + port;
			var listener = new HttpListener();
			listener.Prefixes.Add(s_url + "/");
			listener.Start();
			s_listener = listener;
			new Thread(() => serve(listener)) { IsBackground = true }.Start();
			return s_url;
		}

		public static void stop()
		{
			s_listener?.Close();
			s_listener = null;
		}

		static void serve(HttpListener listener)
		{
			while (true) {
				HttpListenerContext c;
				try { c = listener.GetContext(); }
				catch (Exception) { return; }
				try { answer(c); }
				catch (Exception) { c.Response.StatusCode = 500; c.Response.Close(); }
			}
		}

		static void answer(HttpListenerContext c)
		{
			string path = c.Request.Url.AbsolutePath;
			byte[] body = null;
			if (path == "/ExtNotify/ExtNotify.aspx") body = utf8(cross_list(c.Request.QueryString));
			else if (path == "/gettime.php") body = utf8(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
			else if (path == "/GameData/CouponCheck.aspx") body = utf8(coupon_check(c.Request));
			else if (path.EndsWith(".png")) body = File.ReadAllBytes(file("blank.png"));
			else if (File.Exists(file("cdn" + path))) body = File.ReadAllBytes(file("cdn" + path));
			if (body == null) c.Response.StatusCode = 404;
			else c.Response.OutputStream.Write(body);
			c.Response.Close();
		}

		static string file(string name)
		{
			string dir = Environment.GetEnvironmentVariable("GAME_SERVER_DATA");
			if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetDirectoryName(typeof(ServerStandIn).Assembly.Location), "Servers", "data");
			return Path.Combine(dir, name);
		}

		static byte[] utf8(string s)
		{
			return Encoding.UTF8.GetBytes(s);
		}

		// The apps of cross_promotion.json shown to the asking app (not itself) in its country, with the image for its screen.
		static string cross_list(NameValueCollection q)
		{
			string country = q["country"] ?? "empty";
			var list = new JsonArray();
			foreach (var app in JsonNode.Parse(File.ReadAllText(file("cross_promotion.json"))).AsArray()) {
				string id = (string)app["id"];
				if (id == q["id"] || !shown(country, (string)app["allow"], (string)app["deny"])) continue;
				list.Add(new JsonObject { ["url"] = (string)app["img"] + "_" + q["screen"], ["id"] = id });
			}
			return new JsonObject { ["notilistcnt"] = list.Count, ["notilist"] = list }.ToJsonString();
		}

		// "empty" is an unknown country: only apps without country lists. An allow list admits only its countries, else a deny list bars its own.
		static bool shown(string country, string allow, string deny)
		{
			if (country == "empty") return allow == "" && deny == "";
			if (allow != "") return Array.IndexOf(allow.Split('|'), country) >= 0;
			return Array.IndexOf(deny.Split('|'), country) < 0;
		}

		static readonly object s_lock = new object();

		// "OK" and the coupon's key for a code listed in coupons.json, once (the codes redeemed are kept, a line each, in
		// servers/coupons_redeemed.txt of the data folder, across runs); else "ERR".
		static string coupon_check(HttpListenerRequest r)
		{
			string code = HttpUtility.ParseQueryString(new StreamReader(r.InputStream).ReadToEnd())["coupon"]?.ToUpperInvariant();
			var codes = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file("coupons.json")));
			string redeemed = Path.Combine(UnityEngine.Application.dataDir(), "servers", "coupons_redeemed.txt");
			lock (s_lock)
			{
				if (code == null || !codes.TryGetValue(code, out string key) || (File.Exists(redeemed) && Array.IndexOf(File.ReadAllLines(redeemed), code) >= 0)) return "ERR";
				Directory.CreateDirectory(Path.GetDirectoryName(redeemed));
				File.AppendAllLines(redeemed, new[] { code });
				return "OK" + key;
			}
		}
	}
}
