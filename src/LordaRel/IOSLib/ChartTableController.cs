/*
 * Fades the primary chart as the map zooms and switches a terrain underlay on and off with it. The
 * ChartTableView sends pan and zoom events to viewport_dirty. That method recomputes the chart's
 * on-screen proportion first, because the switch and pick-mode checks read it, and then refreshes
 * the feedback. Three-finger swipes change a separate fade through threefinger_fade_delta. Each
 * auto-underlay flag records that this code turned terrain on, so only terrain it showed itself is
 * hidden again later.
 */
using System;
using OpenTK;
using LordaRel.XP;
using FenneRo;

namespace LordaRel.IOSLib {
	public class ChartTableController {

		public static ChartTableController instance;

		public ChartTableView view;
		public ChartTableNative native;
		SceneController sceneController;

		/// <summary>
		/// The view is built before native; the view's constructor also creates the
		/// ChartTableSelectX instance and subscribes to TouchMove scale and move notifications.
		/// </summary>
		public ChartTableController (SceneController sceneController) {
			instance = this;
			this.sceneController = sceneController;
			view = new ChartTableView (this);
			native = new ChartTableNative (this);
			fb = new MyFeedbackPresenter (this);
			sceneController.registerFeedback (fb);
			chartDownloader = new ChartDownloader ();
		}

		private MyFeedbackPresenter fb;
		private ChartDownloader chartDownloader;

		private outline_specs best_match;

		private bool zoom_auto_underlay = false;
		private bool swipe_auto_underlay = false;

		public static float grayFade = 0;

		public void viewport_dirty(bool move_event, bool scale_event, bool scale_was_pinch) {
			Orientation or = Background.orientation_live;
			// Without a live orientation, best_match keeps its previous value.
			if (or != null) {
				best_match = ChartOutlines.lookup2.best_match(new LLPointD(or.clat, or.clon));
			}
			if (move_event && scale_event) {
				Console.WriteLine ("BOTH");
			}

			if (scale_was_pinch) {

				ChartTableSelectX.chart_prop_calc();

				ChartTableSelectX.scale_switch_check();

				ChartTableSelectX.pickmode_check();

				native.picklist_show();

				bool terrain_visible = SceneController.instance.terrain_visible();
				float alpha = ChartTableSelectX.raw_scale_alpha;
				// Example: with raw_scale_alpha 0.5, terrain hidden, display_scale 2000 and no
				// countdown, terrain is shown. It is hidden again only after alpha rises above
				// 0.95 and display_scale drops below 1500.
				if (alpha < 0.95 && !terrain_visible && (TouchMove.instance.display_scale > 1500) && !ChartTableSelectX.switch_countdown) {
					sceneController.toggle_terrain ();
					zoom_auto_underlay = true;
				}
				if (alpha > 0.95 && terrain_visible && zoom_auto_underlay) {
					if (TouchMove.instance.display_scale < 1500) {
						sceneController.toggle_terrain ();
						zoom_auto_underlay = false;
					}
				}
			}

			if (move_event) {

				ChartTableSelectX.move_switch_check();

			}

			ChartTableSelectX.feedback_multi_update(best_match);

			if (scale_event) {
				native.dirty_update_soon ();
			}
		}

		public void viewport_tick() {
		}

		public void threefinger_fade_delta(float delta) {
			// A delta of 0.1 moves chart_swipe_alpha by 0.2, and fade_apply clamps the result to
			// 0.001..1.
			float TUNE = +2;
			ChartTableSelectX.fade_apply (delta * TUNE);

			float alpha = ChartTableSelectX.chart_swipe_alpha;

			bool terrain_visible = SceneController.instance.terrain_visible();
			if (alpha < 0.95 && !terrain_visible) {
				sceneController.toggle_terrain ();
				swipe_auto_underlay = true;
			}
			if (alpha > 0.95 && terrain_visible) {
				if (swipe_auto_underlay) {
					sceneController.toggle_terrain ();
					swipe_auto_underlay = false;
				}
			}


		}

		public void threefinger_start() {
			ChartTableSelectX.scale_start ();
		}

		public outline_specs BestMatch() {
			return best_match;
		}

		private class MyFeedbackPresenter : FeedbackPresenter {
			private ChartTableController outer;
			public MyFeedbackPresenter (ChartTableController outer) {
				this.outer = outer;
			}


		}
	}
} // namespace
