/*
 * Keeps static state that fades the primary chart by how large it appears on screen and switches
 * to another chart after a countdown. It also runs a pick mode in which the user taps a chart
 * outline. chart_prop_calc turns the chart's scale into a screen proportion and an alpha, and it
 * must run before scale_switch_check and pickmode_check, which do nothing while chart_prop_valid
 * is false. A proportion above 12 starts a three-tick NSTimer countdown that ends in a chart
 * switch. A proportion below 0.3 at floor alpha enters pick mode, which lasts until a chart is
 * selected.
 */
using System;
using System.Collections.Generic;
using LordaRel.XP;
using OpenTK;
using FenneRo;
using System.Diagnostics;
using System.IO;
using OBLADOR;

namespace LordaRel.IOSLib {

	public class ChartTableSelectX {

		public static ChartTableSelectX instance;

		public static float chart_swipe_alpha = 1.0f;
		public static float chart_scale_alpha = 1.0f;

		public static bool pick_mode = false;

		public ChartTableSelectX () {

			display_state = DisplayState.normal;
			instance = this;
		}

		public static bool pick_apply(Vector2 location) {
			bool ret = pick_apply_real (location);
			return ret;
		}

		/// <summary>
		/// The result is the product of the two fades, e.g. scale 0.5 and swipe 0.4 give 0.2; the
		/// view applies it to every tile it draws.
		/// </summary>
		public static float chart_alpha() {
			float alpha = chart_scale_alpha * chart_swipe_alpha;
			if (alpha != last_alpha) {
				last_alpha = alpha;
			}

			return alpha;
		}

		public static float outline_alpha() {

			// Runs first so that an expired highlight no longer counts as picked.
			sel_expire ();

			float alpha = 0;
			if (sel_picked ()) {
				// A picked outline fades from 1 at pick time. sel_expire returns the state to
				// normal once 1.5 has elapsed, when alpha is about 0.25.
				alpha = 1.0f - (float)(clib.mtime () - pick_time) / 2;
			} else if (switch_countdown) {
				alpha = 0;
			} else {
				// show outline when chart almost gone
				alpha = 1 - chart_scale_alpha * 2;
			}
			return alpha;
		}

		private static void chart_alpha_reset() {
			chart_scale_alpha = 1.0f;
			ChartTableNative native = SceneController.instance.chartTableController.native;
			native.outline_feedback_hide();
		}

		private static double pick_time;
		private static float last_alpha;

		public static bool chart_prop_valid = false;
		public static float chart_prop;

		public static void chart_prop_calc() {

			// It is cleared first, so every early return below leaves both checks inactive,
			// including all of pick mode.
			chart_prop_valid = false;
			if (pick_mode) {
				return;
			}

			Chart chart = Charting.primary_chart ();
			if (chart == null) {
				return;
			}
			float screenprop = chart_screen_prop(chart);

			// When want_pilot is false, proportion 0 makes calc_chart_alpha return 0.001, which
			// lets pickmode_check start pick mode. When it is true, the proportion stays invalid.
			if (chart.chart_name.Contains("1998.kap")) {
				if (!Charting.want_pilot) {
					screenprop = 0;
				} else {
					return;
				}
			}

			chart_scale_alpha = calc_chart_alpha (screenprop);
			chart_prop = screenprop;
			chart_prop_valid = true;
		}

		public static Foundation.NSTimer switch_timer;
		public static bool switch_countdown;
		public static bool scaleup_cancelled;
		public static int scaleup_n;
		public static bool scaleup_actioned;
		public static float scaleup_propval;
		public static string switch_want;

		public static void scale_switch_check() {

			ChartTableController con = SceneController.instance.chartTableController;

			// scale charts
			if (!chart_prop_valid) {
				return;
			}

			// After a cancelled countdown, no new one starts until the proportion falls to half
			// the value recorded when it began; e.g. starting at 13 requires 6.5 or less.
			if (scaleup_cancelled && chart_prop > (scaleup_propval / 2)) {
				return;
			}
			scaleup_cancelled = false;

			if (want_switch_early (chart_prop)) {

				if (switch_countdown) {
					return;
				}

				Chart want = Charting.primary_chart();
				List<Chart> candidates = Charting.picklist_charts();
				int index = candidates.IndexOf(want);
				// Walks back from the primary chart to the nearest earlier picklist entry with a
				// different raw scale. Example: for [A 50k, B 25k, C 25k] with C primary, B is
				// skipped and A is chosen. If there is no such entry, or the primary is absent,
				// nothing happens.
				while (index >= 0) {
					index--;
					if (index < 0) {
						break;
					}
					Chart smaller = candidates[index];
					if (smaller.chartRawScale() != want.chartRawScale()) {
						break;
					}
				}
				if (index < 0) {
					return;
				}

				switch_soon (candidates[index].chart_name, chart_prop);

			} else {
				// Zooming back below 12 during a countdown aborts it and sets scaleup_cancelled.
				if (switch_countdown) {
					switch_countdown = false;
					scaleup_cancelled = true;

					con.native.scaleup_feedback_hide ();

					if (switch_timer != null) {
						switch_timer.Invalidate();
						switch_timer = null;
					}
				}
			}
		}

		public static void move_switch_check() {
			return;
		}

		public static void switch_soon(string chart_name, float scaleup_proportion) {
			switch_countdown = true;
			switch_want = chart_name;
			scaleup_propval = scaleup_proportion;
			// A running timer keeps its count and only the target and feedback change; a fresh
			// countdown starts at 3.
			if (switch_timer != null) {
				feedback_multi_update(null);
			} else {
				scaleup_cancelled = false;
				scaleup_actioned = false;
				scaleup_n = 3;
				feedback_multi_update(null);
				switch_timer_run();
			}
		}

		public static void switch_timer_run() {
			if (switch_timer != null) {
				Console.WriteLine ("TIMER ALREADY RUNNING!!");
			} else {
				// Timers fire once per second and chain. switch_timer is cleared at each tick so
				// the next one can be scheduled. The counts go 3, 2, 1, and the switch happens on
				// the third tick.
				switch_timer = Foundation.NSTimer.CreateScheduledTimer(1,
					delegate (Foundation.NSTimer obj) {
						switch_timer = null;
						scaleup_n--;
						if (scaleup_n > 0) {
							feedback_multi_update(null);
							switch_timer_run ();
						} else {
							switch_countdown = false;
							switch_now();
							switch_timer = null;
						}
					});
			}
		}

		public static void switch_now() {
			ChartTableController con = SceneController.instance.chartTableController;
			scaleup_actioned = true;
			con.native.scaleup_feedback_hide ();
			scale_autoswitch_new ();
		}

		/// <summary>
		/// Callers inside the switch path pass null, because during a countdown best_match is not
		/// used.
		/// </summary>
		public static void feedback_multi_update(outline_specs best_match) {
			ChartTableController con = SceneController.instance.chartTableController;
			if (switch_countdown) {
				con.native.scaleup_feedback_show (1.0f);
				con.native.scaleup_feedback_update(switch_want, scaleup_n );
				ChartTableController.grayFade = 1;
			} else {
				con.native.outline_feedback_show (outline_alpha ());
				con.native.outline_feedback_update (best_match);
				ChartTableController.grayFade = 0;
			}
		}

		public static void pickmode_check() {

			// scale outlines
			if (!chart_prop_valid) {
				return;
			}

			if (want_pickmode (chart_prop)) {
				// Pick mode never starts while a switch countdown is showing.
				if (switch_countdown) {
					return;
				}
				Log.imsg ("PICK MODE STARTED");
				start_pickmode ();
				Background.reset_processing ();
			}
		}

		public static void start_pickmode() {
			// Alpha is set to 0.01, not the 0.001 floor. While pick_mode is true, chart_prop_calc
			// stops recomputing it.
			pick_mode = true;
			chart_swipe_alpha = 1.0f;
			chart_scale_alpha = 0.01f;
		}

		/// <summary>
		/// A null chart counts as a proportion of 1, and a NaN or out-of-range scale counts as 0,
		/// which calc_chart_alpha turns into 0.001.
		/// </summary>
		public static float chart_screen_prop(Chart chart) {
			if (chart == null) {
				return 1.0f;
			}
			float scale = chart.chart_scale;
			if (float.IsNaN(scale)) {
				return 0;
			}

			if (scale < 0.000001) {
				return 0;
			}
			if (scale > 1000000f) {
				return 0;
			}

			float prop = TouchMove.to_screenprop (scale);
			return prop;
		}

		/// <summary>
		/// True for proportions of about 0.399 to 20.2, where the limit alpha exceeds 0.99. The
		/// call also overwrites raw_scale_alpha, which the controller reads for its terrain
		/// decision.
		/// </summary>
		public static bool scale_ok(Chart c) {
			float prop = chart_screen_prop (c);
			if (prop == float.NaN) {
				return false;
			}
			if (prop < 0.000001) {
				return false;
			}
			if (prop > 1000000) {
				return false;
			}
			float scale_alpha = 0;
			chart_scale_limits (prop, ref scale_alpha);
			return scale_alpha > 0.99;
		}

		private static float calc_scale_alpha(float prop) {
			float scale_alpha = 1;
			chart_scale_limits (prop, ref scale_alpha);

			return scale_alpha;
		}

		private static float calc_chart_alpha(float prop) {

			float alpha = 1;
			if (prop == float.NaN) {
				return 0.001f;
			}
			if (prop < 0.000001) {
				return 0.001f;
			}
			if (prop > 1000000) {
				return 0.001f;
			}

			chart_scale_limits (prop, ref alpha);

			// Runs after the limits, so an active scale_override can lift the alpha back to 1.
			pick_alpha_override (prop, ref alpha);
			return alpha;
		}

		public static float raw_scale_alpha;

		/// <summary>
		/// Below 0.4 the alpha ramps linearly, e.g. 0.35 gives 0.5, and 0.3 or less is floored at
		/// 0.001. Above 20 it falls as (40 - prop) / 20, e.g. 30 gives 0.5, but never goes below
		/// 0.1. raw_scale_alpha holds the value before any pick override.
		/// </summary>
		private static void chart_scale_limits(float prop, ref float scale_ref) {

			float alpha = 0;
			float ss = 20;

			float maxdiv = 2.0f * ss;

			if (prop < 0.4) {
				alpha = (prop - 0.3f) / 0.1f;
			} else if (prop > ss) {
				alpha = (maxdiv - prop) / ss;
				if (alpha < 0.1f) {
					alpha = 0.1f;
				}
			} else {
				alpha = 1;
			}
			if (alpha < 0.001f) {
				alpha = 0.001f;
			}
			scale_ref = alpha;
			raw_scale_alpha = alpha;
		}

		private static bool want_pickmode(float prop) {
			if (prop == float.NaN) {
				return true;
			}
			// Relies on exact equality with the 0.001 floor, so an alpha raised by
			// pick_alpha_override blocks pick mode.
			return prop < 0.3f && chart_scale_alpha == 0.001f;
		}

		private static bool want_switch(float prop) {
			return prop > 25.0f && chart_scale_alpha < 0.95f;
		}

		private static bool want_switch_early(float prop) {
			return prop > 12.0f;
		}

		public static long select_ms = 0;

		public enum DisplayState { normal, download, good, bad };

		private static DisplayState display_state;

		/// <summary>
		/// Clamped to 0.001..1.
		/// </summary>
		public static void fade_apply(float delta) {
			ChartTableSelectX.chart_swipe_alpha += delta;
			if (ChartTableSelectX.chart_swipe_alpha < 0.001f) {
				ChartTableSelectX.chart_swipe_alpha = 0.001f;
			}
			if (ChartTableSelectX.chart_swipe_alpha > 1.0f) {
				ChartTableSelectX.chart_swipe_alpha = 1.0f;
			}
		}

		private static void pick_alpha_override(float prop, ref float scale_alpha_ref) {

			if (Background.orientation == null) {
				return;
			}
			Chart chart = Charting.primary_chart ();
			double display_scale = Background.orientation.display_scale;

			if (chart != null) {
				// A nonzero override ends when display_scale falls below it or the proportion
				// exceeds 0.4. Otherwise the chart stays fully opaque; e.g. override 5000, display
				// 6000 and prop 0.35 give alpha 1 instead of 0.5.
				if (chart.scale_override != 0) {
					if ((display_scale < chart.scale_override) || (prop > 0.4f)) {
						Log.imsg ("SCALEALPHA OVERRIDE ENDED {0} {1}", display_scale < chart.scale_override * 0.9f, prop > 0.4f);
						chart.scale_override = 0;
					} else if (chart.scale_override <= display_scale) {
						scale_alpha_ref = 1.0f;
					}
				}

			}
		}

		private static float rt = 0;
		private static bool pick_apply_real(Vector2 location) {

			// Taps only select while the chart is faded to 0.7 or less.
			if (chart_scale_alpha > 0.7f) {
				return false;
			}

			outline_specs outline = ChartOutlines.current_sel;
			if (outline == null) {
				return false;
			}
			string name = outline.name;
			if (name == "50_1.kap") {
				// oz general
				return false;
			}
			Log.imsg ("Try for chart:{0}", name);

			// The upper-cased name is used only for the file lookup and download; selection uses
			// the outline's own name.
			name = name.Replace ("nz", "NZ");

			// check for absence
			string file = MainSpace.App.chartfile ("NZ", name);
			bool exists = File.Exists (file);
			if (!exists) {
				// A missing file is downloaded and selected when it arrives, and the tap reports
				// false right away.
				ChartDownloader.download_one (name, () => {
					actually_select_chart(outline.name);
				}, () => {});
				return false;
			}

			actually_select_chart (outline.name);
			Log.imsg ("PICK MODE ENDED");
			return true;
		}

		public static void actually_select_chart(string name) {
			// Sets the good state and pick_time, which drive the white outline fade in
			// outline_alpha.
			sel_outline (DisplayState.good);
			Charting.select_chartbyname (name);
			Log.imsg ("Chart Picked:{0}", name);
			chart_alpha_reset ();
			pick_mode = false;
		}

		public void public_chart_select(string name) {
			Charting.select_chartbyname (name);
			chart_alpha_reset ();
			pick_mode = false;
		}

		public static void scale_start() {
			rt = 0;
		}

		public static bool scale_autoswitch_old(float delta, bool force) {

			Log.imsg ("Switch charts d={0}", delta);
			rt += delta;

			// The switcher's opacity ramps with the accumulated delta, e.g. rt 0.2 gives 0.5. A
			// switch needs |rt| above 0.5 unless it is forced.
			float alpha = (float)((Math.Abs(rt) - 0.05) / 0.3);
			alpha = Math.Max (0, alpha);
			alpha = Math.Min (1, alpha);

			ExtraUI.instance.show_switcher (alpha);

			if ((rt >= -0.5) && (rt <= 0.5) && !force) {
				return false;
			}

			LordaRel.XP.Dbg.StopWatch sw = new LordaRel.XP.Dbg.StopWatch ();

			string new_name = null;
			string cur_chart = Charting.cur_chart_name ();

			// charts we may switch 2
			Chart current = Charting.primary_chart();
			List<Chart> poss = Charting.rechart_candidates ();
			// Sorts by scale, largest first.
			poss.Sort(delegate(Chart a, Chart b) { return b.chart_scale.CompareTo(a.chart_scale);});
			if (rt >= 0) {
				poss.Reverse ();
			}
			foreach (Chart c in poss) {
				Log.imsg ("Candidates {0} scale={1}", c.chart_name, c.chart_scale);
			}

			bool next = false;
			// Candidates on the wrong side of the current chart are skipped. The last candidate
			// seen before reaching the current name becomes the target, which is its nearest
			// neighbour. Example: ascending [10k, 20k, 50k] with current 50k gives 20k. If the
			// current name is never reached, the last candidate is used.
			foreach (Chart c in poss) {
				if (current != null) {
					if ((rt > 0) && (c.chart_scale > current.chart_scale)) {
						continue;
					}
					if ((rt < 0) && (c.chart_scale < current.chart_scale)) {
						continue;
					}
				}
				string c_name = c.chart_name.ToLower();
				Log.imsg ("Checking {0} scale={1}", c.chart_name, c.chart_scale);
				if (c_name == cur_chart) {
					next = true;
					break;
				}
				new_name = c_name;
			}

			Log.imsg ("New Chart={0}", new_name);

			select_ms = sw.ElapsedMilliseconds;

			if (new_name == null || new_name == cur_chart) {
				return false;
			}

			rt = 0;
			ExtraUI.instance.show_switching (new_name);
			Background.refolio_trigger ("chart_" + new_name);
			chart_swipe_alpha = 1.0f;
			return true;
		}

		public static void scale_end() {
			rt = 0;
			ExtraUI.instance.hide_switcher ();
		}

		public static void scale_autoswitch_new() {
			// Both fades reset so the new chart appears fully opaque.
			Background.refolio_trigger ("chart_" + switch_want);
			chart_swipe_alpha = 1.0f;
			chart_scale_alpha = 1;
		}

		public static void sel_outline(DisplayState state) {
			display_state = state;
			if (display_state != DisplayState.normal) {
				pick_time = clib.mtime ();
			}

		}

		/// <summary>
		/// RGBA: normal green, download blue, good white, bad red.
		/// </summary>
		public static Vector4 sel_color() {
			if (display_state == DisplayState.normal) {
				return new Vector4 (0, 1, 0, 1);
			} else if (display_state == DisplayState.download) {
				return new Vector4 (0, 0, 1, 1);
			} else if (display_state == DisplayState.good) {
				return new Vector4 (1, 1, 1, 1);
			}

			return new Vector4 (1, 0, 0, 1);
		}

		public static void sel_expire() {

			if (display_state == DisplayState.normal) {
				return;
			}

			// A download highlight lasts 40, bad 0.6 and good 1.5, measured in the units of
			// clib.mtime.
			double elapsed = clib.mtime () - pick_time;
			if ((display_state == DisplayState.download) && (elapsed > 40)) {
				display_state = DisplayState.normal;
			}
			if ((display_state == DisplayState.bad) && (elapsed > 0.6)) {
				display_state = DisplayState.normal;
			}
			if ((display_state == DisplayState.good) && (elapsed > 1.5)) {
				display_state = DisplayState.normal;
			}

		}

		public static bool sel_picked() {

			return display_state == DisplayState.good;
		}

		public static void sel_reset() {
			sel_outline(DisplayState.normal);
		}
	}
} // namespace
