using System;
using System.IO;
using CoreGraphics;
using LordaRel.IOSLib;
using SkiaSharp;
using UIKit;
using Xunit;

namespace NavApp.Tests
{
	// The native chart library behind the Chart class, on the bundle's synthetic
	// pilot chart 03SPPC1998.kap (src/native/make_pilot_kap.py): 1024x768 Mercator, 1:7,500,000.
	[Collection ("app")]
	public class ChartTests
	{
		static readonly SKColor land = new SKColor (230, 210, 150), mid_sea = new SKColor (160, 200, 235), margin = SKColors.White;

		[Fact]
		public void pilot_chart_header_and_calibration ()
		{
			var chart = new Chart ("03SPPC1998.kap");
			Assert.False (chart.chart_bad);
			Assert.Equal (1024, chart.pix_width);
			Assert.Equal (768, chart.pix_height);
			Assert.Equal (7500000, chart.chartRawScale ());
			Assert.Equal (-10.0, chart.region.lat_max, 6);
			Assert.Equal (-195.0, chart.region.lon_min, 6);

			LLPointD mid = chart.llForChartPixel (512, 384);
			Assert.Equal (-24.61686, mid.lat, 4);
			Assert.Equal (-174.52, mid.lon, 4);
			var px = chart.chartPixelForLL (mid.lat, mid.lon);
			Assert.Equal (512, px.X, 6);
			Assert.Equal (384, px.Y, 6);
			// either side of the date line is the same place
			Assert.Equal (chart.chartPixelForLL (-25, 180), chart.chartPixelForLL (-25, -180));
		}

		[Fact]
		public void coverage_polygon_is_tighter_than_the_region ()
		{
			var chart = new Chart ("03SPPC1998.kap");
			Assert.True (chart.llInPoly (new LLPointD (-24.6, -174.5)));
			// in the margin outside the neat line, and in the cut-off south-east corner
			foreach (var pt in new LLPointD[] { new LLPointD (-10.314984, 165.32), new LLPointD (-36.819282, -155.0) }) {
				Assert.True (chart.llInRegion (pt));
				Assert.False (chart.llInPoly (pt));
			}
			Assert.False (chart.llInPoly (new LLPointD (-33.9, 151.2)));
		}

		[Fact]
		public void a_file_that_is_not_a_chart_is_refused ()
		{
			string bad = MainSpace.App.chartfile ("NZ", "Notes.kap");
			FenneRo.clib.string_to_file ("passage notes, not a chart\n", bad);
			Assert.True (new Chart ("Notes.kap").chart_bad);
		}

		[Fact]
		public void magnetic_variation_comes_from_the_field_model ()
		{
			Assert.Equal (20, Chart.variation (new LLPointD (-36.85, 174.76)));
			Assert.Equal (12, Chart.variation (new LLPointD (-33.87, 151.21)));
			Assert.Equal (-8, Chart.variation (new LLPointD (35.68, 139.77)));
			Assert.Equal (0, Chart.variation (new LLPointD (double.NaN, 174.76)));
		}

		static SKColor pixel (string tile, int x, int y)
		{
			using (var bmp = SKBitmap.Decode (RunningApp.data + "/Library/chart_cache/03SPPC1998.kap_03SPPC1998.kap_" + tile + ".png"))
				return bmp.GetPixel (x, y);
		}

		// The menu band's "Pilot Charts" shows the pilot chart, whose tile cache the native library renders
		[Fact]
		public void pilot_chart_tiles_are_rendered_into_the_cache ()
		{
			SceneVC.instance.InvokeOnMainThread (() => SceneVC.instance.TogglePilot ());
			RunningApp.until (() => File.Exists (MainSpace.App.chartfile ("NZ", "03SPPC1998.kap.cached")), "the pilot chart's tile cache");

			Assert.Equal (19, Directory.GetFiles (MainSpace.App.chart_path2 (""), "03SPPC1998.kap_*").Length);
			Assert.Equal (land, pixel ("0_2_1", 88, 144));
			Assert.Equal (mid_sea, pixel ("0_2_1", 0, 0));
			Assert.Equal (margin, pixel ("4_0_0", 0, 0));
			Assert.Equal (land, pixel ("4_0_0", 37, 25));
			// beyond the chart's edge the tile is transparent
			Assert.Equal (0, pixel ("4_0_0", 100, 100).Alpha);
		}

		// A grid tile cut to the chart's edge keeps its top row at the top: 4x4, its top half red,
		// cut to 3 columns and 2 rows.
		[Fact]
		public void a_tile_cut_to_the_chart_edge_stays_upright ()
		{
			UIImage img;
			using (var cs = CGColorSpace.CreateDeviceRGB ())
			using (var context = new CGBitmapContext (IntPtr.Zero, 4, 4, 8, 16, cs, CGImageAlphaInfo.PremultipliedLast)) {
				context.SetFillColor (1, 0, 0, 1);
				context.FillRect (new CGRect (0, 2, 4, 2));	// y up: the top half
				img = UIImage.FromImage (context.ToImage ());
			}
			using (var cut = SKBitmap.Decode (ImageUtil.limit_width (img, 4, 4, 3, 2).AsPNG ().ToArray ())) {
				Assert.Equal (SKColors.Red, cut.GetPixel (0, 0));
				Assert.Equal (0, cut.GetPixel (3, 0).Alpha);
				Assert.Equal (0, cut.GetPixel (0, 3).Alpha);
			}
		}
	}
}
