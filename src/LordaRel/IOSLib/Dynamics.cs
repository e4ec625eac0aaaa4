/*
 * Paces navigation work. dynamics_run performs the fast navigation step on every call, and once
 * the background is ready it runs the UI tick and the full navigation step on one call in every
 * 61, counting down from 60.
 */
using OpenTK;
using FenneRo;
using Foundation;
using OBLADOR;

namespace LordaRel.IOSLib {
	public class Dynamics {

		public Dynamics () {
		}

		public static bool dynamics_actioned = false;

		public static void init() {
		}

		public static int run_counter = 60; // ie its near

		public static void dynamics_run() {

			Navigation.dynamics_nav_fast ();

			if (!SceneController.bg_ready ()) {
				return;
			}

			run_counter--;
			if (run_counter >= 0) {
				return;
			}
			run_counter = 60;

			Navigation.ui_tick ();

			Navigation.dynamics_nav_run();
		}

		/// <summary>
		/// Setting the counter to 0 makes the next ready call run the full step.
		/// </summary>
		public static void reset_counter() {
			run_counter = 0;
		}

		public static void set_actioned() {
			dynamics_actioned = true;
		}
	}
} // namespace
