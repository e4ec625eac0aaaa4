// Stand-in for the outside hosts' pictures of the world: a coarse land outline of the earth, drawn
// with SkiaSharp into map tiles (web Mercator x/y/z), chart rasters and weather charts of a lat/lon box.
using System;
using System.Collections.Generic;
using SkiaSharp;

namespace StubServers
{
	public class MapStyle
	{
		public SKColor sea, land, coast, grid;
		public float coast_width = 1;

		public MapStyle (SKColor sea, SKColor land, SKColor coast, SKColor grid)
		{
			this.sea = sea;
			this.land = land;
			this.coast = coast;
			this.grid = grid;
		}
	}

	// Where a picture lies: pixel x from longitude, pixel y from latitude.
	public class Frame
	{
		public int width, height;
		public double lon0, lon1;	// lon1 > lon0, past 180 when the frame crosses it
		public double y0, y1;		// projected latitude of the top and bottom edges
		public bool mercator;

		public static double merc (double lat)
		{
			lat = Math.Max (-89.5, Math.Min (89.5, lat));
			return Math.Log (Math.Tan (Math.PI / 4 + lat * Math.PI / 360));
		}

		public static double unmerc (double y)
		{
			return Math.Atan (Math.Sinh (y)) * 180 / Math.PI;
		}

		public Frame (int width, int height, double lat_top, double lon_left, double lat_bottom, double lon_right, bool mercator)
		{
			this.width = width;
			this.height = height;
			this.mercator = mercator;
			lon0 = lon_left;
			lon1 = lon_right > lon_left ? lon_right : lon_right + 360;
			y0 = mercator ? merc (lat_top) : lat_top;
			y1 = mercator ? merc (lat_bottom) : lat_bottom;
		}

		// The web Mercator tile x/y at zoom z (row 0 at the top).
		public static Frame tile (int z, int x, int y, int size)
		{
			double n = Math.Pow (2, z);
			var f = new Frame (size, size, 0, x / n * 360 - 180, 0, (x + 1) / n * 360 - 180, true);
			f.y0 = Math.PI * (1 - 2 * y / n);
			f.y1 = Math.PI * (1 - 2 * (y + 1) / n);
			return f;
		}

		public SKPoint point (double lat, double lon)
		{
			double py = mercator ? merc (lat) : lat;
			return new SKPoint ((float)((lon - lon0) / (lon1 - lon0) * width), (float)((py - y0) / (y1 - y0) * height));
		}

		public double lat_at (double py)
		{
			double y = y0 + py / height * (y1 - y0);
			return mercator ? unmerc (y) : y;
		}

		public double lon_at (double px)
		{
			return lon0 + px / width * (lon1 - lon0);
		}
	}

	public static class World
	{
		// Coarse coastlines, longitude then latitude.
		static readonly double[][] land = {
			new double[] { -168,66, -162,70, -141,70, -115,68, -95,72, -82,73, -80,63, -94,59, -82,52, -78,62, -64,60, -56,52, -66,44, -70,41, -76,35, -81,31, -80,25, -84,30, -90,29, -97,27, -97,21, -91,18, -87,21, -88,16, -83,10, -77,8, -80,7, -86,12, -92,15, -105,20, -110,24, -112,29, -115,30, -118,34, -124,40, -124,48, -130,55, -140,60, -152,58, -165,54, -158,58, -165,62 },
			new double[] { -77,8, -72,12, -62,10, -52,5, -50,0, -35,-5, -39,-15, -41,-22, -48,-26, -54,-34, -58,-38, -65,-41, -68,-50, -68,-55, -73,-53, -75,-45, -73,-37, -71,-28, -70,-18, -76,-14, -81,-6, -80,0, -78,2 },
			new double[] { -73,78, -60,82, -30,83, -20,80, -18,75, -22,70, -32,68, -42,60, -48,61, -53,66, -55,70, -68,76 },
			new double[] { -24,65, -22,66.5, -15,66.5, -13,65, -18,63.5, -22,64 },
			new double[] { -5,50, 1,51, 2,53, -2,56, -2,58, -5,58.5, -6,56, -3,54, -5,52 },
			new double[] { -10,36, -9,43, -2,43, -5,48, 2,51, 8,54, 10,57, 5,58, 5,62, 14,67, 20,70, 28,71, 40,67, 44,68, 60,69, 70,73, 80,73, 100,77, 112,74, 130,71, 150,71, 170,70, 180,68, 180,66, 178,64, 170,60, 163,56, 156,51, 155,59, 143,59, 137,54, 141,48, 135,43, 129,41, 127,37, 126,35, 121,40, 122,37, 119,34, 122,30, 120,24, 111,21, 108,22, 106,17, 109,12, 105,9, 100,13, 100,7, 103,1, 98,8, 98,16, 94,17, 92,22, 87,21, 80,15, 80,10, 77,8, 73,16, 72,21, 67,24, 62,25, 57,26, 56,24, 59,22, 52,16, 43,13, 39,21, 35,28, 34,31, 35,36, 27,37, 26,40, 23,40, 22,37, 19,40, 16,38, 16,41, 12,44, 13,46, 10,44, 8,44, 3,43, -1,37, -6,36 },
			new double[] { -180,68, -172,65, -180,64 },
			new double[] { -17,21, -17,15, -12,7, -8,4, -2,5, 9,4, 9,-1, 13,-6, 12,-17, 15,-27, 18,-34, 26,-34, 32,-29, 35,-24, 40,-15, 40,-10, 39,-5, 42,0, 51,11, 44,11, 38,18, 33,28, 32,31, 20,32, 11,34, 10,37, 0,36, -6,36, -10,30, -14,26 },
			new double[] { 44,-25, 47,-25, 50,-15, 49,-12, 44,-16 },
			new double[] { 130,31, 132,34, 135,34, 140,35, 142,39, 141,45, 143,44, 145,43, 141,41, 140,38, 137,37, 133,36, 130,34 },
			new double[] { 120,18, 122,18, 124,13, 121,14 },
			new double[] { 109,2, 117,7, 119,5, 118,1, 116,-4, 110,-3 },
			new double[] { 95,5, 98,4, 104,-2, 106,-6, 101,-3 },
			new double[] { 105,-6, 114,-7, 114,-8, 106,-7 },
			new double[] { 131,-1, 138,-2, 147,-6, 150,-10, 143,-9, 138,-8, 134,-4 },
			new double[] { 113,-22, 114,-26, 115,-34, 118,-35, 124,-34, 131,-31, 138,-35, 140,-38, 146,-39, 150,-37, 153,-32, 153,-25, 146,-19, 142,-10, 141,-17, 136,-12, 131,-11, 126,-14, 122,-17 },
			new double[] { 145,-41, 148,-41, 148,-43, 146,-43.5 },
			new double[] { 172.7,-34.4, 174.3,-35.3, 175.0,-36.8, 176.0,-37.6, 178.5,-37.7, 177.9,-39.3, 176.9,-39.6, 176.2,-41.0, 175.2,-41.6, 174.6,-41.3, 175.0,-40.0, 173.8,-39.3, 174.6,-38.0, 174.7,-37.0, 173.5,-35.5 },
			new double[] { 172.7,-40.5, 174.0,-41.0, 174.3,-41.7, 173.2,-43.0, 172.8,-43.8, 171.2,-44.5, 170.6,-45.9, 169.0,-46.6, 166.5,-46.0, 166.6,-45.2, 168.2,-44.0, 170.6,-42.9, 171.5,-41.8, 172.1,-40.9 },
			new double[] { -180,-90, -180,-78, -150,-76, -120,-73, -90,-72, -60,-64, -45,-77, 0,-70, 40,-69, 90,-66, 120,-66, 150,-69, 170,-72, 180,-78, 180,-90 },
		};

		// Each coastline as a path in the frame, once for each turn of longitude it may show in.
		static List<SKPath> land_paths (Frame f)
		{
			var paths = new List<SKPath> ();
			foreach (double turn in new double[] { -360, 0, 360 }) {
				foreach (double[] poly in land) {
					var path = new SKPath ();
					for (int i = 0; i < poly.Length; i += 2) {
						SKPoint p = f.point (poly [i + 1], poly [i] + turn);
						if (i == 0)
							path.MoveTo (p);
						else
							path.LineTo (p);
					}
					path.Close ();
					paths.Add (path);
				}
			}
			return paths;
		}

		// Land and sea, the coastline and a graticule every step degrees.
		public static void draw_map (SKCanvas canvas, Frame f, MapStyle style, double step, bool antialias)
		{
			canvas.Clear (style.sea);
			draw_land (canvas, f, style, step, antialias);
		}

		public static void draw_land (SKCanvas canvas, Frame f, MapStyle style, double step, bool antialias)
		{
			using (var fill = new SKPaint { Color = style.land, IsAntialias = antialias, Style = SKPaintStyle.Fill })
			using (var line = new SKPaint { Color = style.coast, IsAntialias = antialias, Style = SKPaintStyle.Stroke, StrokeWidth = style.coast_width }) {
				foreach (SKPath path in land_paths (f)) {
					canvas.DrawPath (path, fill);
					if (style.coast.Alpha > 0)
						canvas.DrawPath (path, line);
					path.Dispose ();
				}
			}
			if (style.grid.Alpha == 0)
				return;
			using (var grid = new SKPaint { Color = style.grid, IsAntialias = antialias, Style = SKPaintStyle.Stroke, StrokeWidth = 1 }) {
				for (double lon = Math.Floor (f.lon0 / step) * step; lon <= f.lon1; lon += step) {
					float x = f.point (0, lon).X;
					canvas.DrawLine (x, 0, x, f.height, grid);
				}
				double top = f.lat_at (0), bottom = f.lat_at (f.height);
				for (double lat = Math.Floor (bottom / step) * step; lat <= top; lat += step) {
					float y = f.point (lat, f.lon0).Y;
					canvas.DrawLine (0, y, f.width, y, grid);
				}
			}
		}

		// Graticule spacing that gives a few lines a tile.
		public static double tile_grid (int z)
		{
			return z <= 2 ? 30 : z <= 4 ? 10 : z <= 6 ? 5 : z <= 8 ? 1 : z <= 11 ? 0.25 : 1 / 60.0;
		}

		public static byte[] tile (int z, int x, int y, MapStyle style, SKEncodedImageFormat format)
		{
			Frame f = Frame.tile (z, x, y, 256);
			using (var bitmap = new SKBitmap (256, 256))
			using (var canvas = new SKCanvas (bitmap)) {
				draw_map (canvas, f, style, tile_grid (z), true);
				return encode (bitmap, format);
			}
		}

		// A rain chart valid at a time: two lows travel east with the hours, with their isobars and
		// a band of rain each.
		public static byte[] rain_chart (Frame f, DateTime valid)
		{
			var style = new MapStyle (new SKColor (205, 225, 245), new SKColor (235, 230, 205), new SKColor (90, 90, 90), new SKColor (0, 0, 0, 50));
			double hours = (valid - new DateTime (2000, 1, 1)).TotalHours;
			using (var bitmap = new SKBitmap (f.width, f.height))
			using (var canvas = new SKCanvas (bitmap))
			using (var isobar = new SKPaint { Color = new SKColor (40, 40, 40), IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = 1 }) {
				draw_map (canvas, f, style, 5, true);
				for (int i = 0; i < 2; i++) {
					double lon = f.lon0 + ((hours * 0.5 + i * 40) % (f.lon1 - f.lon0));
					double lat = (f.lat_at (0) + f.lat_at (f.height)) / 2 + 8 * Math.Sin (hours / 30 + i * 2);
					SKPoint c = f.point (lat, lon);
					float r = f.width / 6f;
					var rain = SKShader.CreateRadialGradient (new SKPoint (c.X + r / 2, c.Y), r, new SKColor[] { new SKColor (230, 40, 40, 200), new SKColor (240, 220, 40, 170), new SKColor (40, 180, 60, 120), SKColors.Transparent }, null, SKShaderTileMode.Clamp);
					using (var paint = new SKPaint { Shader = rain, IsAntialias = true })
						canvas.DrawCircle (c.X + r / 2, c.Y, r, paint);
					for (float ir = r / 5; ir < 2 * r; ir += r / 5)
						canvas.DrawOval (c, new SKSize (ir * 1.4f, ir), isobar);
				}
				return encode (bitmap, SKEncodedImageFormat.Png);
			}
		}

		// A colour for each point of the sea from value(lat, lon), land over it.
		public static byte[] field_chart (Frame f, Func<double, double, SKColor> value)
		{
			var style = new MapStyle (SKColors.Transparent, new SKColor (200, 200, 200), new SKColor (60, 60, 60), new SKColor (0, 0, 0, 40));
			using (var bitmap = new SKBitmap (f.width, f.height))
			using (var canvas = new SKCanvas (bitmap)) {
				for (int py = 0; py < f.height; py++) {
					double lat = f.lat_at (py + 0.5);
					for (int px = 0; px < f.width; px++)
						bitmap.SetPixel (px, py, value (lat, f.lon_at (px + 0.5)));
				}
				draw_land (canvas, f, style, 10, true);
				return encode (bitmap, SKEncodedImageFormat.Png);
			}
		}

		// Blue for cold, red for warm, from 0 to 1.
		public static SKColor ramp (double t)
		{
			t = Math.Max (0, Math.Min (1, t));
			return new SKColor ((byte)(255 * t), (byte)(255 * (1 - Math.Abs (t - 0.5) * 2)), (byte)(255 * (1 - t)));
		}

		public static byte[] encode (SKBitmap bitmap, SKEncodedImageFormat format)
		{
			using (SKImage image = SKImage.FromBitmap (bitmap))
			using (SKData data = image.Encode (format, 85))
				return data.ToArray ();
		}
	}
}
