// Stand-in for the web hosts the program reaches (no machine here reaches the internet): map tile
// servers, the chart publishers, MetVUW-style weather charts, the fleet feed and the seafarer page,
// one HTTP server on this machine's loopback that makes each answer from the request. The program
// reaches it through its one setting, NAVAPP_HOSTS (src/LordaRel/IOSLib/WebHosts.cs), which sends
// http://HOST/PATH to NAVAPP_HOSTS/HOST/PATH. Loading the stand-in starts it on a free port and
// sets NAVAPP_HOSTS, unless NAVAPP_HOSTS is set already (empty: the real hosts).
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using SkiaSharp;

namespace StubServers
{
	public static class OutsideHosts
	{
		static HttpListener listener;

		[ModuleInitializer]
		internal static void start_with_host ()
		{
			if (Environment.GetEnvironmentVariable ("NAVAPP_HOSTS") == null)
				Environment.SetEnvironmentVariable ("NAVAPP_HOSTS", start ());
		}

		// Starts the server (once) and gives its root, http://127.0.0.1:PORT.
		public static string start ()
		{
			lock (typeof (OutsideHosts)) {
				if (listener == null) {
					var probe = new TcpListener (IPAddress.Loopback, 0);
					probe.Start ();
					int port = ((IPEndPoint)probe.LocalEndpoint).Port;
					probe.Stop ();
					listener = new HttpListener ();
					listener.Prefixes.Add (string.Format ("http://127.0.0.1:{0}/", port));
					listener.Start ();
					new Thread (serve) { IsBackground = true, Name = "outside hosts" }.Start ();
				}
				return root ();
			}
		}

		static string root ()
		{
			foreach (string p in listener.Prefixes)
				return p.TrimEnd ('/');
			return null;
		}

		static void serve ()
		{
			while (listener.IsListening) {
				HttpListenerContext ctx;
				try {
					ctx = listener.GetContext ();
				} catch (Exception) {
					return;
				}
				ThreadPool.QueueUserWorkItem (delegate { reply (ctx); });
			}
		}

		static void reply (HttpListenerContext ctx)
		{
			string type = "text/plain";
			byte[] body;
			try {
				// /HOST[:PORT]/PATH
				string raw = ctx.Request.RawUrl.TrimStart ('/');
				int slash = raw.IndexOf ('/');
				string host = slash < 0 ? raw : raw.Substring (0, slash);
				string path = slash < 0 ? "/" : raw.Substring (slash);
				body = answer (host.ToLowerInvariant (), path, DateTime.UtcNow, ref type);
			} catch (Exception e) {
				body = Encoding.UTF8.GetBytes (e.ToString ());
				ctx.Response.StatusCode = 500;
				type = null;
			}
			if (body == null) {
				ctx.Response.StatusCode = 404;
				body = Encoding.UTF8.GetBytes ("Not Found\n");
			} else if (type != null) {
				ctx.Response.ContentType = type;
			}
			try {
				ctx.Response.ContentLength64 = body.Length;
				ctx.Response.OutputStream.Write (body, 0, body.Length);
				ctx.Response.Close ();
			} catch (Exception) {
				// the client has gone
			}
		}

		static Match match (string path, string pattern)
		{
			Match m = Regex.Match (path, pattern, RegexOptions.IgnoreCase);
			return m.Success ? m : null;
		}

		static int n (Match m, int group)
		{
			return int.Parse (m.Groups [group].Value, CultureInfo.InvariantCulture);
		}

		// The body for a request, or null for 404.
		public static byte[] answer (string host, string path, DateTime now, ref string type)
		{
			Match m;
			switch (host) {
			case "khms1.google.com":
				if ((m = match (path, @"^/kh/v=\d+&src=app&x=(\d+)&s=&y=(\d+)&z=(\d+)")) == null)
					return null;
				type = "image/jpeg";
				return tile (n (m, 3), n (m, 1), n (m, 2), satellite, SKEncodedImageFormat.Jpeg);
			case "a.tiles.mapbox.com":
				if ((m = match (path, @"^/v3/examples\.map-(zr0njcqy|zyt2v9k2)/(\d+)/(\d+)/(\d+)\.png$")) == null)
					return null;
				type = "image/png";
				return tile (n (m, 2), n (m, 3), n (m, 4), m.Groups [1].Value == "zr0njcqy" ? streets : terrain, SKEncodedImageFormat.Png);
			case "tiles-1.topomap.co.nz":
				// rows counted from the south edge
				if ((m = match (path, @"^/tiles-topo(250|50)/(\d+)-(\d+)-(\d+)\.png$")) == null || n (m, 2) > 30)
					return null;
				type = "image/png";
				return tile (n (m, 2), n (m, 3), (1 << n (m, 2)) - 1 - n (m, 4), topo, SKEncodedImageFormat.Png);
			case "tiles.marinetraffic.com":
				if ((m = match (path, @"^/ais/density_tiles/(\d+)/(\d+)/tile_(\d+)_(\d+)_(\d+)\.png$")) == null)
					return null;
				type = "image/png";
				return tile (n (m, 3), n (m, 4), n (m, 5), density, SKEncodedImageFormat.Png);
			case "db.geogarage.com:8181":
				if ((m = match (path, @"^/user/marine/api/v1/map/[^/]+/[0-9,]+/(\d+)/(\d+)/(\d+)\.png$")) == null)
					return null;
				type = "image/png";
				return tile (n (m, 1), n (m, 2), n (m, 3), marine, SKEncodedImageFormat.Png);
			case "www.metvuw.com":
				// /forecast/RUN/rain-REGION-RUN-HHH.png, RUN as yyyyMMddHH
				if ((m = match (path, @"^/forecast/(\d{10})/rain-(nz|swp)-\d{10}-(\d{3})\.png$")) == null)
					return null;
				type = "image/png";
				DateTime run = DateTime.ParseExact (m.Groups [1].Value, "yyyyMMddHH", CultureInfo.InvariantCulture);
				Frame box = m.Groups [2].Value == "nz" ? new Frame (512, 512, -21.0, 144.2, -54.45, -164.2, true) : new Frame (512, 512, 18.0, 96.0, -66.0, -137.0, true);
				return World.rain_chart (box, run.AddHours (n (m, 3)));
			case "weather.example":
				type = "image/png";
				if (path == "/sst/pacific.png")
					return World.field_chart (new Frame (512, 512, 34.0, 110.0, -83.5, -64.0, false), (lat, lon) => World.ramp ((28 - 0.45 * Math.Abs (lat) + 2 * Math.Sin (lon / 15)) / 30));
				if (path == "/surf/polar_hi_res.png") {
					double h = now.Ticks / (double)TimeSpan.TicksPerHour;
					return World.field_chart (new Frame (512, 512, 18.4, 132.5, -87.8, -62.5, false), (lat, lon) => World.ramp (Math.Abs (lat) / 90 * (0.6 + 0.4 * Math.Sin (lon / 12 + h / 6))));
				}
				return null;
			case "www.charts.noaa.gov":
				if (path == "/RNCs/RNCProdCat.xml") {
					type = "text/xml";
					return Encoding.ASCII.GetBytes (Charts.noaa_catalogue ("http://www.charts.noaa.gov"));
				}
				if ((m = match (path, @"^/RNCs/(\d+)\.zip$")) == null)
					return null;
				type = "application/zip";
				return Charts.noaa_zip (m.Groups [1].Value);
			case "charts.example":
				if ((m = match (path, @"^/navapp/chartsets/nz/BSB_ROOT/(\w+)/(\w+)01\.KAP$")) == null || !m.Groups [1].Value.Equals (m.Groups [2].Value, StringComparison.OrdinalIgnoreCase))
					return null;
				type = "application/octet-stream";
				return Charts.nz_chart (m.Groups [1].Value);
			case "fleet.example":
				if (path != "/locations.json")
					return null;
				type = "application/json";
				return Encoding.UTF8.GetBytes (fleet (now));
			case "www.yit.nz":
				if (path != "/yacht/seafarer")
					return null;
				type = "text/html";
				return Encoding.UTF8.GetBytes (seafarer (now));
			}
			return null;
		}

		static readonly MapStyle satellite = new MapStyle (new SKColor (12, 35, 75), new SKColor (75, 95, 55), SKColors.Transparent, new SKColor (255, 255, 255, 40));
		static readonly MapStyle streets = new MapStyle (new SKColor (170, 211, 223), new SKColor (242, 239, 233), new SKColor (150, 150, 150), new SKColor (0, 0, 0, 30));
		static readonly MapStyle terrain = new MapStyle (new SKColor (130, 180, 220), new SKColor (200, 215, 170), new SKColor (110, 110, 90), new SKColor (0, 0, 0, 30));
		static readonly MapStyle topo = new MapStyle (new SKColor (180, 220, 245), new SKColor (240, 236, 210), new SKColor (0, 90, 160), new SKColor (200, 120, 120, 90));
		static readonly MapStyle density = new MapStyle (SKColors.Transparent, SKColors.Transparent, new SKColor (255, 60, 0, 140), SKColors.Transparent) { coast_width = 5 };
		static readonly MapStyle marine = new MapStyle (new SKColor (215, 235, 250), new SKColor (250, 225, 160), new SKColor (40, 40, 40), new SKColor (90, 90, 90, 90));

		static byte[] tile (int z, int x, int y, MapStyle style, SKEncodedImageFormat format)
		{
			if (z > 30 || x < 0 || y < 0 || x >= (1 << z) || y >= (1 << z))
				return null;
			return World.tile (z, x, y, style, format);
		}

		static string ll (double v, string pos, string neg)
		{
			double a = Math.Abs (v);
			return string.Format (CultureInfo.InvariantCulture, "{0},{1:0.0}{2}", (int)a, (a - (int)a) * 60, v < 0 ? neg : pos);
		}

		// Five yachts racing Auckland to Suva, a race a week starting Monday 00:00 UTC: where each
		// is at this time, one JSON object a line.
		static string fleet (DateTime now)
		{
			DateTime start = now.Date.AddDays (-(((int)now.DayOfWeek + 6) % 7));
			double hours = (now - start).TotalHours;
			var sb = new StringBuilder ();
			for (int i = 0; i < 5; i++) {
				double f = Math.Min (1, hours * (6.0 + i * 0.4) / 1150);
				double lat = -36.84 + f * (-18.14 + 36.84), lon = 174.77 + f * (178.44 - 174.77) + 0.3 * Math.Sin (f * 9 + i);
				DateTime at = now.AddHours (12);
				sb.AppendFormat (CultureInfo.InvariantCulture, "{{\"date\":\"{0:yyyy-MM-dd}\",\"time\":\"{0:HH:mm}\",\"position\":{1},\"team\":\"Yacht {2}\",\"lat\":\"{3}\",\"lon\":\"{4}\",\"cog\":10.0,\"sog\":{5:0.0},\"dtf\":{6:0.0},\"dtl\":0.0}}\n",
					at, 5 - i, (char)('A' + i), ll (lat, "N", "S"), ll (lon, "E", "W"), 6.0 + i * 0.4, (1 - f) * 1150);
			}
			return sb.ToString ();
		}

		// The yacht's page: its latest update, time in NZ and position going round the Hauraki Gulf.
		static string seafarer (DateTime now)
		{
			double t = now.Ticks / (double)TimeSpan.TicksPerHour / 48 * 2 * Math.PI;
			double lat = -36.6 + 0.3 * Math.Sin (t), lon = 175.1 + 0.3 * Math.Cos (t);
			string pos = string.Format (CultureInfo.InvariantCulture, "{0} {1:0.0}{2} {3} {4:0.0}{5}", (int)Math.Abs (lat), (Math.Abs (lat) % 1) * 60, lat < 0 ? "S" : "N", (int)Math.Abs (lon), (Math.Abs (lon) % 1) * 60, lon < 0 ? "W" : "E");
			return "<html>\n<head><title>Seafarer</title></head>\n<body>\n<div class=\"update-title\">Latest update</div>\n" +
				"<p>" + now.AddHours (12).ToString ("ddd MMM dd HH:mm:ss 'NZST' yyyy", CultureInfo.InvariantCulture) + "</p>\n" +
				"<p><a href=\"#gmap\">" + pos + "</a></p>\n</body>\n</html>\n";
		}
	}
}
