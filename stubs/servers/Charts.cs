// Stand-in for the chart publishers: BSB/KAP raster charts drawn for a chart's box (Mercator,
// the land outline of World.cs), the NZ charts named in the app's chart_areas.txt, and a small
// NOAA-style catalogue whose charts come as zip archives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using SkiaSharp;

namespace StubServers
{
	public static class Charts
	{
		const int DEPTH = 3;
		static readonly SKColor[] palette = { SKColors.White, new SKColor (200, 225, 245), new SKColor (235, 215, 160), new SKColor (60, 60, 60), new SKColor (130, 130, 130) };

		// The NOAA charts held: number, title, north, west, south, east.
		static readonly object[][] noaa = {
			new object[] { "18460", "Strait of Juan de Fuca Entrance", 48.6, -125.2, 48.0, -124.2 },
			new object[] { "18465", "Strait of Juan de Fuca - Eastern Part", 48.5, -123.6, 48.0, -122.6 },
			new object[] { "18400", "Strait of Georgia and Strait of Juan de Fuca", 49.6, -125.0, 47.9, -122.2 },
		};

		static string f (double v)
		{
			return v.ToString ("0.0######", CultureInfo.InvariantCulture);
		}

		public static string noaa_catalogue (string root)
		{
			var sb = new StringBuilder ("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<RNCProductCatalog>\n");
			foreach (object[] c in noaa) {
				double n = (double)c [2], w = (double)c [3], s = (double)c [4], e = (double)c [5];
				sb.AppendFormat ("<chart><number>{0}</number><title>{1}</title><zipfile_location>{2}/RNCs/{0}.zip</zipfile_location><cov><panel>", c [0], c [1], root);
				foreach (double[] v in new[] { new[] { n, w }, new[] { n, e }, new[] { s, e }, new[] { s, w } })
					sb.AppendFormat ("<vertex><lat>{0}</lat><long>{1}</long></vertex>", f (v [0]), f (v [1]));
				sb.Append ("</panel></cov></chart>\n");
			}
			return sb.Append ("</RNCProductCatalog>\n").ToString ();
		}

		// A zip of BSB_ROOT/N/N_1.KAP, or null for a chart not held.
		public static byte[] noaa_zip (string number)
		{
			object[] c = noaa.FirstOrDefault (x => (string)x [0] == number);
			if (c == null)
				return null;
			byte[] chart = kap (number, (string)c [1], (double)c [2], (double)c [3], (double)c [4], (double)c [5]);
			var ms = new MemoryStream ();
			using (var zip = new ZipArchive (ms, ZipArchiveMode.Create, true))
			using (Stream s = zip.CreateEntry (string.Format ("BSB_ROOT/{0}/{0}_1.KAP", number)).Open ())
				s.Write (chart, 0, chart.Length);
			return ms.ToArray ();
		}

		// A chart of chart_areas.txt (in the bundle beside the program) by its file name, or null.
		public static byte[] nz_chart (string name)
		{
			string areas = Path.Combine (iOSHost.Container.bundle, "chart_areas.txt");
			if (!File.Exists (areas))
				return null;
			double n = -90, w = 360, s = 90, e = -360;
			string current = null;
			foreach (string line in File.ReadLines (areas)) {
				string[] p = line.Split (", \r\n".ToCharArray (), StringSplitOptions.RemoveEmptyEntries);
				if (p.Length > 0 && p [0] == "//") {
					current = null;
					if (p.Length >= 8 && p [7].StartsWith ("/")) {
						current = Path.GetFileNameWithoutExtension (p [7]);
						if (current == "BSB_ROOT" && p.Length >= 9)
							current = Path.GetFileNameWithoutExtension (p [8]);
					}
				} else if (p.Length == 4 && current != null && current.Equals (name, StringComparison.OrdinalIgnoreCase)) {
					double[] v = p.Select (x => double.Parse (x, CultureInfo.InvariantCulture)).ToArray ();
					n = Math.Max (n, Math.Max (v [0], v [2]));
					s = Math.Min (s, Math.Min (v [0], v [2]));
					w = Math.Min (w, Math.Min (v [1], v [3]));
					e = Math.Max (e, Math.Max (v [1], v [3]));
				}
			}
			if (n <= s || e <= w)
				return null;
			return kap (name.ToUpperInvariant (), "New Zealand " + name.ToUpperInvariant (), n, w, s, e);
		}

		// A BSB 3 raster chart, 1024 pixels wide, of the box north/west/south/east.
		public static byte[] kap (string number, string title, double north, double west, double south, double east)
		{
			int width = 1024;
			double span = (east > west ? east - west : east + 360 - west);
			int height = (int)Math.Max (64, Math.Min (4096, width * (Frame.merc (north) - Frame.merc (south)) / (span * Math.PI / 180)));
			var frame = new Frame (width, height, north, west, south, east, true);
			double m_px = span * 111320 * Math.Cos ((north + south) / 2 * Math.PI / 180) / width;
			var style = new MapStyle (palette [1], palette [2], palette [3], palette [4]);
			double step = span > 20 ? 5 : span > 5 ? 1 : span > 1 ? 0.25 : 1 / 12.0;

			var text = new List<string> {
				"! Chart made by the outside-hosts stand-in (not for navigation)",
				"VER/3.0",
				"CED/SE=1,RE=01,ED=" + DateTime.UtcNow.ToString ("MM/dd/yyyy", CultureInfo.InvariantCulture),
				"BSB/NA=" + title,
				string.Format ("    NU={0},RA={1},{2},DU=50", number, width, height),
				string.Format ("KNP/SC={0},GD=WGS84,PR=MERCATOR,PP={1},PI=UNKNOWN,SP=UNKNOWN,SK=0.0,TA=90.0", (int)(m_px / 0.0005), f ((north + south) / 2)),
				string.Format ("    UN=METRES,SD=UNKNOWN,DX={0},DY={0}", f (Math.Round (m_px, 1))),
				"OST/1",
				"IFM/" + DEPTH,
			};
			for (int i = 1; i < palette.Length; i++)
				text.Add (string.Format ("RGB/{0},{1},{2},{3}", i, palette [i].Red, palette [i].Green, palette [i].Blue));
			int[][] corners = { new[] { 0, 0 }, new[] { width, 0 }, new[] { width, height }, new[] { 0, height }, new[] { width / 2, height / 2 } };
			for (int i = 0; i < corners.Length; i++)
				text.Add (string.Format ("REF/{0},{1},{2},{3},{4}", i + 1, corners [i] [0], corners [i] [1], f (frame.lat_at (corners [i] [1])), f (norm (frame.lon_at (corners [i] [0])))));
			for (int i = 0; i < 4; i++)
				text.Add (string.Format ("PLY/{0},{1},{2}", i + 1, f (frame.lat_at (corners [i] [1])), f (norm (frame.lon_at (corners [i] [0])))));
			text.Add ("DTM/0.0,0.0");

			var data = new List<byte> (Encoding.ASCII.GetBytes (string.Join ("\r\n", text) + "\r\n"));
			data.AddRange (new byte[] { 0x1a, 0, DEPTH });
			var index = new List<int> ();
			using (var bitmap = new SKBitmap (width, height))
			using (var canvas = new SKCanvas (bitmap)) {
				World.draw_map (canvas, frame, style, step, false);
				var colour = new Dictionary<SKColor, int> ();
				for (int i = 1; i < palette.Length; i++)
					colour [palette [i]] = i;
				for (int y = 0; y < height; y++) {
					index.Add (data.Count);
					data.AddRange (varint (y + 1, 7));
					for (int x = 0; x < width; ) {
						int c;
						if (!colour.TryGetValue (bitmap.GetPixel (x, y), out c))
							c = 1;
						int run = 1;
						while (x + run < width && bitmap.GetPixel (x + run, y) == bitmap.GetPixel (x, y))
							run++;
						byte[] r = varint (run - 1, 7 - DEPTH);
						r [0] |= (byte)(c << (7 - DEPTH));
						data.AddRange (r);
						x += run;
					}
					data.Add (0);
				}
			}
			index.Add (data.Count);	// the last entry points at the index table itself
			foreach (int o in index)
				data.AddRange (new byte[] { (byte)(o >> 24), (byte)(o >> 16), (byte)(o >> 8), (byte)o });
			return data.ToArray ();
		}

		static double norm (double lon)
		{
			return (lon + 540) % 360 - 180;
		}

		// n in the low first_bits of the first byte, then 7 bits a byte; all bytes but the last
		// have the high bit set.
		static byte[] varint (int n, int first_bits)
		{
			int k = 0;
			while ((n >> (first_bits + 7 * k)) != 0)
				k++;
			var b = new byte[k + 1];
			b [0] = (byte)(n >> (7 * k));
			for (int i = 1; i <= k; i++)
				b [i] = (byte)((n >> (7 * (k - i))) & 0x7f);
			for (int i = 0; i < k; i++)
				b [i] |= 0x80;
			return b;
		}
	}
}
