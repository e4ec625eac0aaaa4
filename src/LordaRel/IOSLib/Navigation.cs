/*
 * Static hub for own-ship navigation. It holds the GPS instance, the latest position, the ship and
 * track controllers, the labels, selection and line views, and the active course. init keeps the
 * Background queue, restores target, recent location and active flag from nav.json, creates GPS
 * according to SceneController flags, and creates labels. dynamics_nav_run calls fg_late_init,
 * which builds the remaining controllers once and on every call swaps in any track finished in the
 * background. It then redraws the course when SelfController.update_count changes, and saves dirty
 * state at most every 20 seconds. dynamics_mygps samples a position every 60th call, filters it
 * and feeds the ship, track and viewport.
 */
using System;
using System.Collections.Generic;
using System.IO;

using FenneRo;
using OpenTK;
using OBLADOR;


namespace LordaRel.IOSLib
{
	public class Navigation
	{
		/// <summary>
		/// The Background given to init. It is handed to the calipers and the long-press selector.
		/// </summary>
		public static Background queue;

		/*
		 * GPS
		 */

       	public static LLPointD location = new LLPointD(-35.846088333333334, 174.65106499523162);

		/// <summary>
		/// Null while GPS is disabled, simulated or replayed (see reinit).
		/// </summary>
		public static GPS gps;

		/*
		 * TRACKS (was DBInspectTracks)
		 */

		static bool late_init_done = false;

		public static TrackController the_track_controller;

		public static TrackingModule the_track_module;

		/*
		 * SHIP
		 */
		public static SelfController the_ship;

		public static OvFleet the_fleet;

		public static MarksController labels;

		public static SelectionView the_selection;

		public static NavLinesView the_lines;

		/*
		 * COURSE
		 */
		public static CourseView the_course;

		public static LLPointD recent_location;

		public static LLPointD target_location;

		public static bool navigation_active = false;

		static int routing_update;

		/// <summary>
		/// persist_dirty is set by NavigateTo, NavigateFrom and stop_nav. last_saved starts at
		/// DateTime.MinValue, so the first dirty persist writes at once.
		/// </summary>
		public static nav_state persisted;
		public static bool persist_dirty;
		static DateTime last_saved;

		public static void init(Background bg)
		{
			queue = bg;

			state_recover();

			reinit();
			labels_init();
		}

		public static void fg_late_init()
		{
			// Each piece is created only when missing. The ship and track module are built on the
			// first call only.
			if (SceneController.calipers == null)
				SceneController.calipers = new CalipersController(SceneController.instance, queue);
			
			if (SceneController.touch_oldselect == null)
				selector_load();

			if (!late_init_done) {
				ship_load();
				track_load_early();
			}

			// Runs on every call, so a track finished by track_load_async is switched in on this
			// thread.
			track_load_async_apply();

			late_init_done = true;
		}

		/// <summary>
		/// Shape of nav.json. The constructor's first point is the target, the second the recent
		/// location.
		/// </summary>
		public class nav_state{
			public double target_lat;
			public double target_lon;
			public double recent_lat;
			public double recent_lon;
			public bool navigation_active;

			public nav_state(LLPointD ll, LLPointD ll2, bool navigation_active)
			{
				target_lat = ll.lat;
				target_lon = ll.lon;
				recent_lat = ll2.lat;
				recent_lon = ll2.lon;
				this.navigation_active = navigation_active;
			}

		}

		public static void dynamics_nav_fast()
		{
			dynamics_mygps();
		}

		public static void dynamics_nav_run()
		{
			fg_late_init();

			dynamics_routing();
			persist();
		}

		public static void remesh()
		{
			if(the_track_controller != null && the_track_controller.view != null)
				the_track_controller.view.remesh();
			if(labels != null)
				labels.update_view();
		}

		/// <summary>
		/// Moves the own-ship marker and ship with a fixed accuracy of 10. It leaves the track
		/// untouched and marks the fix as not real.
		/// </summary>
		public static void self_update_fake(LLPointD ll)
		{
			location.normalise();

			LocationController locationController = SceneController.instance.locationController;
			locationController.set_self_loc(ll, true);
			SelfController.last_was_real = false;
			ship_logit(ll, (float)(10f));
		}

		/// <summary>
		/// Real fixes also go to the track module, together with their accuracy.
		/// </summary>
		public static void self_update_real(LLPointD ll, float accuracy)
		{
			LocationController locationController = SceneController.instance.locationController;
			locationController.set_self_loc(ll, true);
			SelfController.last_was_real = true;

			ship_logit(ll, accuracy);
			track_logit(ll, accuracy);
		}

		/// <summary>
		/// Countdown that starts at 1, so the first call samples at once and later calls sample
		/// every 60th time.
		/// </summary>
		public static int one_of_n = 1;

		//appears to be called once for each frame drawn
		public static void dynamics_mygps()
		{
			if (SceneController.gps_disabled)
				return;

			one_of_n--;
			if (one_of_n > 0)
				return;
			one_of_n = 60;

			location = GPS.fetch_location();

			// Exactly (0, 0) is treated as no fix yet.
			if ((double)location.lat == 0.0 && (double)location.lon == 0.0) {
				Log.imsg("Ignore ZERO gps coord");
				return;
			}

			float accuracy = GPS.accuracy;
			// Fixes worse than 30 m are dropped, but location has already been overwritten by
			// then.
			if (accuracy > 30) {
				Log.imsg("Ignore low res gps coord acc={0}",accuracy);
				return;
			}

            location.normalise();

			Navigation.self_update_real(location, accuracy);
			SceneController.UpdateViewportLocation(location);

			// One-shot flag: the first accepted fix after it is set recentres the viewport, then
			// the flag is cleared.
			if (SceneController.centerNextValidPosition) {
				Console.WriteLine("CenterScreen TouchMove lat={0} lon={1}", location.lat, location.lon);

				TouchMove.set_viewport_ll (location);

				SceneController.centerNextValidPosition = false;
			}
		}

		public static void remove_old()
		{
			if (SceneController.gps_disabled) {

				if (gps != null) {
					gps.stop();
					gps = null;
				}
			}
		}

		/// <summary>
		/// Only live mode keeps a GPS. Disabled, simulate and replay modes stop and drop any
		/// existing one, and repeated calls in live mode reuse the current instance.
		/// </summary>
		static public void reinit()
		{
			remove_old ();

			if (SceneController.gps_disabled)
				return;

			if (SceneController.gps_simulate || SceneController.gps_replay) {
				if (gps != null) {
					gps.stop();
					gps = null;
				}
				return;
			}

			if (gps == null)
				gps = new GPS();
		}

		public static void selector_load()
		{
			SceneController.touch_oldselect = new OvOldLongPress(queue);
		}

		public static void ship_load()
		{
			LocationController locationController = SceneController.instance.locationController;

			the_ship = new SelfController();
			the_ship.ship_init(new LLPointD(locationController.self_lat, locationController.self_lon));
		}

		public static void track_load_early()
		{
			the_track_module = new TrackingModule (Background.instance);
		}

		public static void track_load_async(int type)
		{
			// Loads off the main thread. loading_track is assigned last, so track_load_async_apply
			// only ever sees a fully loaded controller.
			XP.MThread.Decouple (()=> {
				int type2 = type;

				TrackController track_loader = new TrackController(Background.instance);

				track_loader.tc_load(type2);

				//Do this last
				the_track_module.loading_track = track_loader;

				Console.WriteLine("track loaded");
			});
		}

		public static void track_load_async_apply()
		{
			TrackController track_loader = the_track_module.loading_track;

			if (track_loader == null)
				return;

			// Cleared before the switch so each loaded track is applied once.
			the_track_module.loading_track = null;
			//Here the main thread switches this track in
			// make sure none of this code is reachable until the track is fully loaded
			the_track_controller = track_loader;
			the_track_module.live_track = track_loader;

			Console.WriteLine("track async_apply start");

			track_loader.show_check ();

			Console.WriteLine("track async_apply end");

		}

		public static void ship_logit(LLPointD location, float accuracy)
		{
			if (the_ship == null)
				return;

			the_ship.ship_update(location);
		}

		public static void track_logit(LLPointD location, float accuracy)
		{
			if (the_track_module == null)
				return;

			the_track_module.tm_add_location(location, accuracy);
		}

		public static void ui_tick()
		{
			labels.tick();
		}

		public static void labels_init()
		{
			if (labels != null)
				return;

			labels = new MarksController(Background.instance);
		}

		public static void add_label(LLPointD ll)
		{
			labels.add_mark(ll);
		}

		public static void remove_label(MarkInfo mark)
		{
			if (mark == null)
				return;

			labels.remove_mark(mark);
		}
			
		public static void selection_show(LLPointD ll)
		{
			selection_show (ll, null);
		}

		public static void selection_show(LLPointD ll, MView selectedView)
		{
			if (the_selection == null) {
				the_selection = new SelectionView();
				SceneController.instance.view.cursor_layer.AddSubview(the_selection);
			}
			the_selection.scene_update(ll);
			the_selection.targetView = selectedView;
		}

		public static void selection_hide()
		{
			MarksController.selection_reset ();

			if (the_selection == null)
				return;

			the_selection.hide();
		}

		public static void navline_add(LLPointD ll1, LLPointD ll2)
		{
			if (the_lines == null) {
				the_lines = new NavLinesView();
				SceneController.instance.view.track_layer.AddSubview(the_lines);
			}

			the_lines.add_line(ll1, ll2);

			the_lines.scene_update();
		}

		public static void navline_hide()
		{
			if (the_lines == null)
				return;
		}

		public static void dynamics_routing() {

			// Works only when update_count has changed since the last call. NavigateTo and
			// NavigateFrom increment it to force a redraw.
			int update = SelfController.update_count;
			if (routing_update == update)
				return;
			routing_update = update;

			LocationController locationController = SceneController.instance.locationController;

			if (navigation_active)
			{
				// Creates the course view the first time only.
				start_nav();

				recent_location = new LLPointD (locationController.self_lat, locationController.self_lon);
				the_course.update(recent_location, target_location);
                // Logs when self_when is more than 10 behind clib.time().
                if (locationController.self_when < (clib.time() - 10))
                    Log.imsg("the_course.bearing");
			}
		}

		static string state_file()
		{
			return MainSpace.App.data_path + "/Library/nav.json";
		}

		static void state_recover()
		{
			if (!File.Exists (state_file()))
				return;

			// Any read or parse failure is caught and logged, and the defaults stay in place.
			try{
				persisted = Newtonsoft.Json.JsonConvert.DeserializeObject<nav_state>(File.ReadAllText(state_file()));

				target_location = new LLPointD(persisted.target_lat, persisted.target_lon);
				recent_location = new LLPointD(persisted.recent_lat, persisted.recent_lon);
				navigation_active = persisted.navigation_active;

				Log.imsg ("Recover succeeded ({0})", state_file ());

				// Incremented so that, if it matched update_count, the next dynamics_routing no
				// longer sees them equal and draws the restored course.
				routing_update++;
			}catch(Exception e){
				Log.imsg ("Recover failed {0} ({1})", e.ToString(), state_file ());
			}
		}

		public static void state_persist()
		{
			try{
				persisted = new nav_state (target_location, recent_location, navigation_active);
				clib.string_to_file (Newtonsoft.Json.JsonConvert.SerializeObject (persisted), state_file ());
				Log.imsg ("Persist succeeded ({0})", state_file ());
			}catch(Exception e){
				Log.imsg ("Persist failed {0} ({1})", e.ToString(), state_file ());
			}


		}

		public static void persist()
		{

			if (!persist_dirty)
				return;

			// While the 20-second throttle is active the flag stays set, so the change is written
			// on a later call.
			if ((DateTime.Now - last_saved).TotalSeconds < 20)
				return;

			last_saved = DateTime.Now;
			persist_dirty = false;
			state_persist();
		}

		public static void NavigateTo(LLPointD ll)
		{
			// Sets the target, marks state dirty and bumps update_count so the next
			// dynamics_routing redraws the course.
			navigation_active = true;

			target_location = ll;
			persist_dirty = true;

			SelfController.update_count++;
			Dynamics.reset_counter();

			ExtraUI.instance.hide_pointpicker();
		}
		
		public static void NavigateFrom(LLPointD ll)
		{
			recent_location = ll;
			persist_dirty = true;
			
			SelfController.update_count++;
			Dynamics.reset_counter();
		}

		public static void start_nav()
		{
			if (the_course != null)
				return;
			
			the_course = new CourseView();
			SceneController.instance.view.vessel_layer.AddSubview(the_course);
			SceneController.instance.navPaneController.updateShowing(true);
		}

		public static void stop_nav()
		{
			navigation_active = false;
			persist_dirty = true;
			
			// Dropping the view means start_nav creates a fresh one next time.
			the_course.RemoveFromSuperview();
			the_course = null;
			SceneController.instance.navPaneController.updateShowing(false);
		}

		public static bool ship_active()
		{
			if (the_ship == null)
				return false;

			return the_ship.is_active();
		}

	}

	/// <summary>
	/// Plain data record for another vessel: name, type, timestamp, position, motion values and
	/// previous position.
	/// </summary>
	public class vessel_info{
		public string name;
		public string vessel_type;
		public long timestamp;
		public LLPointD location;
		public float speed;
		public float course;
		public float turning;
		public LLPointD last_location;

	}

	/// <summary>
	/// Keeps the Background it is given. ship_init and scene_update have empty bodies.
	/// </summary>
	public class OvFleet
	{
		Background bg;

		MMesh icon_mesh;
		MMesh track_mesh;

		List<vessel_info> vessels;

		public OvFleet(Background bg)
		{
			this.bg = bg;
		}
		
		// called once
		public void ship_init()
		{
		}

		public void scene_update()
		{
		}

	}
}
