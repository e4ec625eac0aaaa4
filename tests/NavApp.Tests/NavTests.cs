using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using iOSHost;
using LordaRel.IOSLib;
using MainSpace;
using Xunit;

namespace NavApp.Tests
{
	// Ranges, menus that reopen, the charts' jobs, the panel's mode and the app mode (issues 13 and 17).
	[Collection ("app")]
	public class NavTests
	{
		const string C = ShapeTests.C;

		internal static void main (Action a)
		{
			SceneVC.instance.InvokeOnMainThread (() => a ());
		}

		// the vessel to a GPS fix: the menu button's GPS corner button on, the fix (the view centres
		// on it), the GPS off again
		static void vessel (double lat, double lon)
		{
			Host.Command ("tap 512 724");
			Host.Command ("wait 1500");
			Host.Command ("tap 47 69");
			Host.Command (string.Format (CultureInfo.InvariantCulture, "gps {0} {1}", lat, lon));
			RunningApp.until (() => Math.Abs (TrackingModule.tm_vessel_location ().lat - lat) < 1e-6, "the fix");
			Host.Command ("tap 47 69");
			Host.Command ("tap 512 724");
		}

		// Settings → Marine Charts: row 0 "Disabled", 1 "NZ KAP Raster charts"
		static void charts (int row)
		{
			GlobeTests.settings (116);
			Host.Command ("tap 512 " + (182 + 44 * row));
			Host.Command ("tap 900 20");
		}

		// the NZ charts on and NZ52 picked at 36.4° S 175° E, where NZ53, NZ22 and NZ14060 lie too
		// (a pick of a chart not yet here downloads it): the view set there as an activity sets it,
		// in pick mode, then pinched out until NZ52's outline is the one under the centre
		static void nz52 ()
		{
			charts (1);
			main (() => {
				TouchMove.instance.reinit (16f, new LLPointD (-36.4, 175.0));
				ChartTableSelectX.start_pickmode ();
			});
			for (int i = 0; i < 8 && SceneController.instance.chartTableController.BestMatch ()?.name != "nz52.kap"; i++)
				Host.Command ("pinch 512 384 0.8");
			Host.Command ("wait 1000");
			Host.Command ("tap 700 500");
			RunningApp.until (() => Charting.cur_chart_name () == "nz52.kap" && File.Exists (App.chartfile ("NZ", "NZ52.kap")), "NZ52");
		}

		// the views with the point menu that a long press at the centre opens; "New Route" closes it
		static string point_menu ()
		{
			Host.Command ("longpress 512 384");
			string menu = Host.Command ("views");
			Host.Command ("tap 732 568");
			return menu;
		}

		// a row of the chart menu (the "edit" corner button's), which opens beside the last touch
		static void chart_menu (int row)
		{
			Host.Command ("tap 900 600");
			main (() => ExtraUI.instance.show_chart_menu ());
			Host.Command ("tap 680 " + (470 + 44 * row));
		}

		// The calipers that the point menu starts measure from the vessel along the
		// great circle: 36.43° N to 21.02° S on one meridian is 3449 nm.
		[Fact]
		public void the_calipers_measure_a_far_range_along_the_great_circle ()
		{
			vessel (36.43, -160);
			main (() => TouchMove.set_viewport_ll (new LLPointD (-21.02, -160)));
			Host.Command ("longpress 512 384");
			Host.Command ("tap 732 656");	// "Calipers"
			string banner = Host.Command ("views");
			Host.Command (C);
			Host.Command ("wait 800");
			Host.Command ("tap 237 192");	// the panel's "Calipers" puts them away
			Assert.Contains ("\"3449nm @ ", banner);
		}

		// After a drag of the calipers' line, the lifted finger leaves both markers at their
		// rest size.
		[Fact]
		public void after_a_drag_of_the_caliper_line_the_markers_rest ()
		{
			vessel (-36.0, 174.9);
			main (() => TouchMove.instance.reinit (16f, new LLPointD (-36.0, 174.9)));
			Host.Command ("wait 500");
			Host.Command ("longpress 512 384");
			Host.Command ("tap 732 656");	// "Calipers"
			Host.Command ("wait 500");
			Host.Command ("drag 512 384 812 584");	// the second point
			LLPointD before = SceneController.calipers.view.p1_location;
			Host.Command ("drag 662 484 692 504");	// the line between the two, which moves both
			Host.Command ("wait 800");
			LLPointD after = SceneController.calipers.view.p1_location;
			int[] expand = null;
			main (() => expand = new [] { "p1_expand", "p2_expand" }.Select (n => (int) typeof (CalipersView).GetField (n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue (SceneController.calipers.view)).ToArray ());
			Host.Command (C);
			Host.Command ("wait 800");
			Host.Command ("tap 237 192");	// the panel's "Calipers" puts them away
			Assert.NotEqual (before.lat, after.lat);
			Assert.Equal (new [] { 0, 0 }, expand);
		}

		// The point menu gives the range from the vessel in nautical miles: 0.1° of latitude
		// is 6.0 nm.
		[Fact]
		public void the_point_menu_gives_the_range_in_nautical_miles ()
		{
			vessel (-36.1, 174.9);
			main (() => TouchMove.set_viewport_ll (new LLPointD (-36.0, 174.9)));
			Assert.Contains ("\"6.0nm @ ", point_menu ());
		}

		// each fix has a vertex at its place in the projection shown, in a track line that the frames
		// draw as it now stands (its upload holds all its vertices)
		static bool track_in_place (double[][] fixes)
		{
			bool placed = false;
			main (() => {
				var lines = Navigation.the_track_controller.view.drawables.Where (m => m.gl_type == GL_TYPE.GL_LINES).ToArray ();
				placed = lines.All (m => m.vertexCount == m.vertices.Count) && fixes.All (f => {
					var p = Meshing.ll_to_xyz (new LLPointD (f [0], f [1]));
					return lines.Any (m => m.vertices.Any (v => (v - p).Length < 1e-3));
				});
			});
			return placed;
		}

		// The fixes that the GPS gives draw the track's segments at once, and after a V
		// to the flat map, and after one back, the track lies along its fixes.
		[Fact]
		public void the_track_draws_each_fix_and_follows_a_v ()
		{
			double[][] fixes = { new [] { -36.8, 174.8 }, new [] { -33.0, 176.0 }, new [] { -29.0, 177.0 } };
			foreach (double[] f in fixes)
				vessel (f [0], f [1]);
			RunningApp.until (() => track_in_place (fixes), "the fixes' segments in the frames", 10);
			Host.Command (ShapeTests.V);
			RunningApp.until (() => SceneController.screen_projection == SCREEN_PROJECTION.MERCATOR && track_in_place (fixes), "the track on the flat map", 10);
			Host.Command (ShapeTests.V);
			RunningApp.until (() => SceneController.screen_projection == SCREEN_PROJECTION.SPHERICAL && track_in_place (fixes), "the track on the globe", 10);
			// the point menu's "New Route" starts the track afresh, and the view draws it so
			point_menu ();
			int left = -1;
			main (() => left = Navigation.the_track_controller.view.drawables.Where (m => m.gl_type == GL_TYPE.GL_LINES).Sum (m => m.vertices.Count));
			Assert.Equal (0, left);
		}

		// After "Move Vessel" the next long press shows the point menu again.
		[Fact]
		public void a_long_press_after_move_vessel_shows_the_point_menu_again ()
		{
			Host.Command ("longpress 512 384");
			Host.Command ("tap 732 612");	// "Move Vessel"
			Host.Command ("wait 800");
			Assert.Contains ("\"Move Vessel\"", point_menu ());
		}

		// "Preprocess this chart" writes every tile of the chart's five levels into its
		// cache, and its banner ends at 100 %.
		[Fact]
		public void preprocess_this_chart_fills_its_tile_cache ()
		{
			nz52 ();
			charts (0);	// no tiles made for the display meanwhile
			RunningApp.until (() => !Charting.prcc_busy, "the native preprocessing that the pick starts");
			string cache = App.chart_path2 ("NZ52.kap_NZ52.kap_");
			foreach (string f in Directory.GetFiles (App.chart_path2 (""), "NZ52.kap_*"))
				File.Delete (f);
			chart_menu (2);
			RunningApp.until (() => !ChartDownloader.as_multi, "the preprocessing", 300);
			string banner = ExtraUI.instance.download_label.Text;
			main (() => ExtraUI.instance.hide_downloading (ExtraUI.instance.download_view));
			Chart chart = Charting.primary_chart ();
			for (int r = 0; r <= 4; r++)
				for (int x = 0; x * (256 << r) < chart.pix_width; x++)
					for (int y = 0; y * (256 << r) < chart.pix_height; y++)
						Assert.True (File.Exists (cache + r + "_" + x + "_" + y + ".png"));
			Assert.StartsWith ("Tile level 4 ", banner);
			Assert.EndsWith (": 100%", banner);
		}

		// The Downloads and Caching screen counts the chart tiles that showing NZ52 wrote, of
		// level 0 and the others, and its Delete of the others removes them.
		[Fact]
		public void the_caching_screen_counts_and_deletes_the_chart_tiles ()
		{
			nz52 ();
			charts (0);
			RunningApp.until (() => !Charting.prcc_busy, "the native preprocessing that the pick starts");
			string dir = App.chart_path2 ("");
			int top = Directory.GetFiles (dir, "*.kap_0_*.png", SearchOption.AllDirectories).Length;
			int all = Directory.GetFiles (dir, "*.png", SearchOption.AllDirectories).Length;
			GlobeTests.settings (568);	// "Downloads and Caching"
			string rows = Host.Command ("views");
			Host.Command ("tap 698 341");	// the other tiles' "Delete"
			Host.Command ("tap 579 436");	// "Delete" in the alert
			RunningApp.until (() => Directory.GetFiles (dir, "*.png", SearchOption.AllDirectories).Length == top, "the deletion");
			Host.Command ("wait 500");
			string after = Host.Command ("views");
			Host.Command ("tap 900 20");
			Assert.Contains ("\"" + top + "files, ", rows.Substring (rows.IndexOf ("Top level tiles")).Split ('\n') [1]);
			Assert.Contains ("\"" + (all - top) + "files, ", rows.Substring (rows.IndexOf ("Other tiles")).Split ('\n') [1]);
			Assert.Contains ("\"0files, 0\"", after.Substring (after.IndexOf ("Other tiles")).Split ('\n') [1]);
		}

		// An X on the finished banner of "Preprocess this chart" leaves no cancel
		// behind: "Download All NZ" then downloads a missing chart (NZ7654, taken out of the folio).
		[Fact]
		public void download_all_after_an_x_on_a_finished_preprocessing_banner ()
		{
			nz52 ();
			charts (0);
			chart_menu (2);
			RunningApp.until (() => !ChartDownloader.as_multi, "the preprocessing", 300);
			Host.Command ("tap 692 55");	// the banner's X
			main (() => Charting.folio_set.TryRemove ("NZ7654.kap", out _));
			File.Delete (App.chartfile ("NZ", "NZ7654.kap"));
			chart_menu (0);
			RunningApp.until (() => !ChartDownloader.download_all_busy && File.Exists (App.chartfile ("NZ", "NZ7654.kap")), "Download All NZ", 120);
		}

		// With the NZ charts on, the chart pick list hides in pick mode.
		[Fact]
		public void the_pick_list_hides_in_pick_mode ()
		{
			charts (1);
			for (int i = 0; i < 12 && !ChartTableSelectX.pick_mode; i++)
				Host.Command ("pinch 512 384 0.4");
			Host.Command ("pinch 512 384 0.9");
			Host.Command ("wait 500");
			string list = Host.Command ("views");
			charts (0);
			Assert.Contains ("UIView (894,50,120,150) hidden", list);
		}

		// With NZ52 shown and the other NZ charts downloaded ("Download All NZ"), a
		// three-finger drag up switches to the next chart by scale, NZ53.
		[Fact]
		public void a_three_finger_drag_switches_to_the_next_chart_by_scale ()
		{
			nz52 ();
			chart_menu (0);
			RunningApp.until (() => !ChartDownloader.download_all_busy && File.Exists (App.chartfile ("NZ", "NZ14060.kap")), "Download All NZ", 300);
			Host.Command ("drag 512 700 512 60 3");
			RunningApp.until (() => Charting.cur_chart_name () == "nz53.kap", "the switch to NZ53");
			charts (0);
		}

		// A position 0.0000001° short of a whole degree prints with the degree carried.
		[Fact]
		public void a_position_just_short_of_a_whole_degree_carries_the_degree ()
		{
			vessel (21.9999999, -159.9999999);
			main (() => TouchMove.set_viewport_ll (new LLPointD (21.9999999, -159.9999999)));
			string menu = point_menu ();
			Assert.Contains ("\"22° 0.00' N\"", menu);
			Assert.Contains ("\"160° 0.00' W\"", menu);
		}

		// A long press where the long-press label was, after a long press elsewhere
		// has put it away, opens the point menu.
		[Fact]
		public void a_long_press_where_the_label_was_opens_the_point_menu ()
		{
			Host.Command ("longpress 512 384");
			Host.Command ("drag 732 650 732 550");	// the menu's last row into view
			Host.Command ("wait 500");
			Host.Command ("tap 732 640");	// "OldView Longpress"
			Host.Command ("longpress 512 200");
			Host.Command ("wait 500");
			Host.Command ("tap 732 384");	// "New Route" closes that menu
			Host.Command ("wait 800");
			Assert.Contains ("\"Move Vessel\"", point_menu ());
		}

		// The activities panel's mode switch opens the features panel, whose own
		// switch opens the activities panel again.
		[Fact]
		public void the_mode_switch_goes_between_the_activities_and_features_panels ()
		{
			Host.Command (C);
			Host.Command ("wait 800");
			Host.Command ("tap 175 39");
			Host.Command ("wait 800");
			string features = Host.Command ("views");
			Host.Command ("tap 65 39");
			Host.Command ("wait 800");
			string activities = Host.Command ("views");
			Host.Command ("tap 275 39");
			Assert.Contains ("Activities | [Features]", features);
			Assert.DoesNotContain ("\"Coastal Nav\"", features);
			Assert.Contains ("[Activities] | Features", activities);
			Assert.Contains ("\"Coastal Nav\"", activities);
			Assert.Equal (0, ExtraUI.lpanel_recover ().mode);
		}

		// The program started on a damaged app.json (RunningApp cuts it short) with
		// the state a missing one gives, so the developer menu's "Dev Only", already the mode,
		// leaves it running.
		[Fact]
		public void a_damaged_app_json_leaves_the_developer_menu_working ()
		{
			Host.Command ("drag 512 767 512 500");
			Host.Command ("wait 800");
			Host.Command ("tap 512 362");	// "Dev Only"
			File.Delete (RunningApp.data + "/Library/app.json");
			Assert.False (AppDelegate.instance.persisted.fullApp);
		}

		// An empty app.json, read as on start, leaves the default state too.
		[Fact]
		public void an_empty_app_json_leaves_the_developer_menu_working ()
		{
			File.WriteAllText (RunningApp.data + "/Library/app.json", "");
			main (() => typeof (AppDelegate).GetMethod ("state_recover", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (AppDelegate.instance, null));
			a_damaged_app_json_leaves_the_developer_menu_working ();
		}
	}
}
