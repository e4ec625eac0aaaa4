using System;
using System.IO;
using System.Linq;
using iOSHost;
using LordaRel.IOSLib;
using Xunit;

namespace NavApp.Tests
{
	// Globe tiles, projections and overlays.
	[Collection ("app")]
	public class GlobeTests
	{
		// rows of the settings hub, at their table y
		const int UNDERLAY = 72, OVERLAY = 160, TRIP = 480, UI_OPTIONS = 524;

		// a screen of the settings hub, reached by the C and the activities panel's Settings button
		internal static void settings (int row)
		{
			Host.Command (ShapeTests.C);
			Host.Command ("wait 800");
			Host.Command ("tap 80 284");
			Host.Command ("wait 800");
			tap_row (row);
		}

		// a row of the settings popover's table, at its table y
		static void tap_row (int y)
		{
			Host.Command ("tap 512 " + (43.5 + 44 + y + 22).ToString (System.Globalization.CultureInfo.InvariantCulture));
			Host.Command ("wait 800");
		}

		static void close_popover ()
		{
			Host.Command ("tap 900 20");
			Host.Command ("wait 800");
		}

		// the cache files of the underlay's source and of source 5 for one level, column and row
		static string[] one_place (string stash)
		{
			var files = Directory.GetFiles (stash, "tile_*", SearchOption.AllDirectories).Where (f => !Path.GetFileName (f).Contains ('.')).ToList ();
			string under = "tile_" + SceneController.underlayTileSource + "_";
			foreach (string over in files.Where (f => Path.GetFileName (f).StartsWith ("tile_5_"))) {
				string same = files.FirstOrDefault (f => Path.GetFileName (f) == under + Path.GetFileName (over).Substring ("tile_5_".Length));
				if (same != null)
					return new [] { same, over };
			}
			return null;
		}

		// With Shipping Routes over the underlay, an overlay tile and an underlay tile
		// of one level, column and row are cached in two files, each its own source's image.
		[Fact]
		public void underlay_and_overlay_tiles_of_one_place_land_in_two_files ()
		{
			string stash = Path.Combine (MainSpace.App.tilesetstash_path, "Library", "TileStash");
			string[] pair = null;
			settings (OVERLAY);
			tap_row (248);
			close_popover ();
			RunningApp.until (() => (pair = one_place (stash)) != null, "an overlay tile where the underlay has one");
			settings (OVERLAY);
			tap_row (72);
			close_popover ();
			Assert.NotEqual (File.ReadAllBytes (pair [0]), File.ReadAllBytes (pair [1]));
		}

		// the underlay's tiles, or none while the background thread changes them
		static TiledEarthNode[] underlay_tiles ()
		{
			try {
				return Geography.tiled_underlay?.tiles.Values.Where (n => n != null).ToArray () ?? new TiledEarthNode [0];
			} catch (InvalidOperationException) {
				return new TiledEarthNode [0];
			}
		}

		// Centred on a GPS fix near 178.5°E (the corner menu's GPS button on, then off again) and
		// zoomed out to level 6, the rings around column 63 reach columns 64 … 66, and column 65 folds onto
		// its own column 1, which gets its tile.
		[Fact]
		public void a_column_two_steps_past_the_date_line_gives_its_own_tile ()
		{
			Host.Command ("tap 512 724");
			Host.Command ("wait 1500");
			Host.Command ("tap 47 69");
			Host.Command ("gps -17 178.5");
			RunningApp.until (() => Math.Abs (Background.orientation.clon - 178.5) < 0.01, "the view centred on the fix");
			Host.Command ("tap 47 69");
			Host.Command ("tap 512 724");
			Host.Command ("pinch 512 384 0.0013");
			RunningApp.until (() => underlay_tiles ().Any (n => n.tile_level == 6 && n.tile_x == 1 && n.drawable != null), "the tile of column 65 at level 6");
		}

		// every underlay tile that has a mesh has one of this projection, and shows it
		static bool drawn_in (SCREEN_PROJECTION projection)
		{
			var meshes = underlay_tiles ().Select (n => n.drawable).Where (m => m != null).ToArray ();
			return meshes.Length > 0 && meshes.All (m => m.screen_projection == projection && !m.hidden);
		}

		// After a V to the flat map, and after one back to the globe, the earth tiles are rebuilt in
		// the new projection and the frames show them.
		[Fact]
		public void after_a_globe_flat_switch_the_earth_tiles_are_drawn_again ()
		{
			Host.Command (ShapeTests.V);
			RunningApp.until (() => drawn_in (SCREEN_PROJECTION.MERCATOR) && StartTests.coloured () > 0.05, "the flat map's tiles in a frame");
			Host.Command (ShapeTests.V);
			RunningApp.until (() => drawn_in (SCREEN_PROJECTION.SPHERICAL) && StartTests.coloured () > 0.05, "the globe's tiles in a frame");
		}

		// Settings → Underlay → "Simple Globe" draws the simple earth (its image a blank
		// placeholder, so white) in place of the tiles; Google Earth is chosen again after.
		[Fact]
		public void the_simple_globe_draws_the_earth ()
		{
			settings (UNDERLAY);
			tap_row (116);
			close_popover ();
			RunningApp.until (() => StartTests.share (c => c.Red > 220 && c.Green > 220 && c.Blue > 220) > 0.1, "the simple earth in a frame", 20);
			settings (UNDERLAY);
			tap_row (160);
			close_popover ();
		}

		// each mark has a sprite at its latitude and longitude in the projection shown
		static bool marks_in_place ()
		{
			bool placed = false;
			NavTests.main (() => {
				var offsets = Navigation.labels.view.mmesh.meshes.SelectMany (m => m.offsets).ToArray ();
				placed = Navigation.labels.model.fetch_marks_list ().All (mark => {
					var p = Meshing.ll_to_xyz (mark.location);
					return offsets.Any (o => Math.Abs (o.X - p.X) + Math.Abs (o.Y - p.Y) + Math.Abs (o.Z - p.Z) < 1e-3);
				});
			});
			return placed;
		}

		// After a V to the flat map, and after one back, each mark sits where its
		// latitude and longitude fall.
		[Fact]
		public void after_a_v_the_marks_sit_at_their_places ()
		{
			Host.Command (ShapeTests.V);
			RunningApp.until (() => SceneController.screen_projection == SCREEN_PROJECTION.MERCATOR && marks_in_place (), "the marks on the flat map", 10);
			Host.Command (ShapeTests.V);
			RunningApp.until (() => SceneController.screen_projection == SCREEN_PROJECTION.SPHERICAL && marks_in_place (), "the marks on the globe", 10);
		}

		// Equidistant chosen in UI Options is the projection shown, and Spherical chosen in
		// Trip brings the globe back.
		[Fact]
		public void the_projection_chosen_in_settings_is_the_one_applied ()
		{
			settings (UI_OPTIONS);
			tap_row (160);
			var chosen = SceneController.screen_projection;
			Host.Command ("tap 300 65");
			Host.Command ("wait 800");
			tap_row (TRIP);
			tap_row (72);
			close_popover ();
			Assert.Equal (SCREEN_PROJECTION.EQUIDISTANT, chosen);
			Assert.Equal (SCREEN_PROJECTION.SPHERICAL, SceneController.screen_projection);
			Assert.True (SceneController.spherical);
		}

		static int strips (string views)
		{
			return views.Split ('\n').Count (l => l.Contains ("UIScrollView (0,668,"));
		}

		// After the NZ Weather activity (its overlay on, no strip), Disabled in Settings →
		// Overlay leaves the program running; two overlays chosen in a row then show one strip, and Disabled
		// takes it away. A strip shown there and closed by its own button leaves the menu button where it
		// rests.
		[Fact]
		public void one_strip_at_most_and_disabled_always_works ()
		{
			Host.Command (ShapeTests.C);
			Host.Command ("wait 800");
			Host.Command ("tap 135 512");
			Host.Command ("wait 800");
			bool weather = SceneController.showOverlay && SceneController.overlayType == LAYER_TYPE.WEATHER;
			settings (OVERLAY);
			tap_row (72);
			tap_row (204);
			tap_row (248);
			int shown = strips (Host.Command ("views"));
			tap_row (72);
			string views = Host.Command ("views");
			close_popover ();
			bool overlay = SceneController.showOverlay;
			// the weather's strip shown from Settings and closed by its own button
			settings (OVERLAY);
			tap_row (204);
			close_popover ();
			bool strip = SceneVC.scrollView != null;
			Host.Command ("drag 1000 718 24 718");
			Host.Command ("tap 50 718");
			Host.Command ("wait 800");
			double button = SceneController.instance.menuController.menuButton.main_mesh.layer_Position.Y;
			Assert.True (weather);
			Assert.Equal (1, shown);
			Assert.Equal (0, strips (views));
			Assert.False (overlay);
			Assert.True (strip);
			Assert.Null (SceneVC.scrollView);
			Assert.InRange (button, 720, 728);
		}

		// The seafarer's position scraped at start becomes a fleet mark beside the fleet feed's.
		[Fact]
		public void the_seafarers_position_becomes_a_fleet_mark ()
		{
			MarkInfo[] marks = null;
			RunningApp.until (() => (marks = Navigation.labels?.model.fetch_marks_list ().ToArray ()) != null && marks.Any (m => m.id == "Seafarer"), "the seafarer's mark");
			MarkInfo mark = marks.First (m => m.id == "Seafarer");
			Assert.Equal (4, mark.type);
			Assert.InRange (mark.location.lat, -36.9, -36.3);
			Assert.InRange (mark.location.lon, 174.8, 175.4);
			Assert.Contains (marks, m => m.type == 4 && m.id.StartsWith ("Yacht"));
		}
	}
}
