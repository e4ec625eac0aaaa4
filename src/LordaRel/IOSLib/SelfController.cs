/*
 * Turns a stream of position fixes into ship heading, speed and course, and reports them to the
 * view, to Navigation and to the nav pane. Heading and speed are smoothed over the last four fixes
 * held in rota and pta. is_active combines target state, GPS setting, the time since the view last
 * updated, and whether the last fix was real.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using LordaRel.XP;
using FenneRo;
using Newtonsoft.Json;
using System.Web;
using OBLADOR;

namespace LordaRel.IOSLib {
	public class SelfController {
		public static int update_count = 0;
		public static LLPointD cur_location;
		public static LLPointD last_location;
		public SelfView view;
		public static bool last_was_real = false;
		private LLPointD last_nav;
		private float recent_course;
		private int recent_time;
		private bool cur_active = false;

		public SelfController () {
			view = new SelfView (Background.instance, this);
			SceneController.instance.view.vessel_layer.AddSubview (view);
		}

		public void ship_init(LLPointD pt) {
			view.scene_update(pt, 0);
		}

		private List<float> rota = new List<float>();
		private List<LLPointD> pta = new List<LLPointD>();

		private bool last_nav_valid = false;

		public void ship_update(LLPointD ptx) {
			LLPointD pt = ptx;

			float ship_rot = 0;
			float ship_rot_adj = 0;

			LLPointD last = last_location;
			// A stored position of exactly 0,0 counts as no previous fix, and the rotation stays
			// 0.
			if ((last.lat != 0.0) || (last.lon != 0.0)) {
				// get real course
				double dl_lon = pt.lon - last.lon;
				double dl_lat = pt.lat - last.lat;
				// Atan2 of the longitude and latitude deltas measures the bearing clockwise from
				// north; e.g. due east gives 90 degrees and a rotation of -π/2.
				double course = TorsazaExtensions.rad2deg(Math.Atan2((dl_lon), (dl_lat)));
				ship_rot = (float)(-TorsazaExtensions.deg2rad(course));
				Log.imsg ("GPS: course={0} rot={1} dl={2}|{3}", course, ship_rot, dl_lat, dl_lon);
			}

			// speed estimate

			float speed_nm = 0;
			pta.Add (ptx);
			// pta holds at most four points, so the first and last are three samples apart, which
			// matches the division by 3; e.g. a distance of 1852 gives 1200.
			if (pta.Count >= 5) {
				pta.RemoveAt (0);
			}
			if (pta.Count > 2) {
				LLPointD first = pta [0];
				LLPointD last2 = pta [pta.Count - 1];

				BEARING_DIST bd = NavCalc.calc_bd (first, last2);

				speed_nm = (bd.dist * 60 * 60) / 1852 / 3;
			}

			rota.Add (ship_rot);
			if (rota.Count >= 5) {
				rota.RemoveAt (0);
			}

			foreach (float r in rota) {
				ship_rot_adj += r;
			}
			// Averages up to four rotations; the first fix adds a 0 to the average.
			ship_rot_adj /= rota.Count;

			view.scene_update (pt, ship_rot_adj );

			if (!last_nav_valid) {
				last_nav = pt;
				last_nav_valid = true;
			} else {
				// last_location still holds the previous fix here, so Navigation navigates from
				// the fix before this one.
				last_nav = last_location;
			}
			last_location = pt;

			// update course

			float sc2 = (float)TorsazaExtensions.rad2deg(-ship_rot_adj);
			// Example: due west gives -90 degrees, reported as 270.
			if (sc2 < 0) {
				sc2 += 360;
			}
			if (sc2 > 360) {
				sc2 -= 360;
			}


			Dynamics.set_actioned();

			Navigation.NavigateFrom (last_nav);

			SceneController.instance.navPaneController.show_current_course_speed (sc2, speed_nm);

			update_count++;
		}

		public void course_update(float course) {
			if (course < 0) {
				course += 360;
			}
			float ship_rot = (float)(-TorsazaExtensions.deg2rad(course));
			recent_course = course;
			recent_time = clib.time();
			view.scene_update (last_location, ship_rot);
		}

		public bool is_active() {
			bool active = true;
			if (!SceneController.target_active) {
				active = false;
			}

			if (SceneController.gps_disabled) {
				active = false;
			}

			// A view that has not updated for more than 20 seconds makes the ship inactive.
			if ((DateTime.Now - view.last_update).TotalSeconds > 20) {
				active = false;
			}

			if (!SelfController.last_was_real) {
				active = false;
			}

			return active;
		}

		public bool update_active() {
			bool active = is_active ();
			if (active != cur_active) {
				cur_active = active;
			}
			// The buttons are refreshed on every call, not only when activity changes.
			SceneController.instance.menuController.updateButtons ();
			return active;
		}
	}
} // namespace
