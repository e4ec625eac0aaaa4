/*
 * Holds the user's own position, which can be restored from a persisted viewer state. self_when is
 * stamped only for real fixes.
 */
using OpenTK;
using LordaRel.XP;
using FenneRo;

namespace LordaRel.IOSLib {
	public class LocationController {

		SceneController sceneController;

		public LocationController (SceneController sceneController, SceneController.viewer_state persisted) {
			this.sceneController = sceneController;
			// Without a persisted state, the position keeps the default values of its fields.
			if (persisted == null) {
				return;
			}
			self_lat = persisted.self_lat;
			self_lon = persisted.self_lon;
			self_when = persisted.self_when;
		}

		private MyFeedbackPresenter fb;

		public double self_lat;
		public double self_lon;
		public int self_when;

		public void set_self_loc(LLPointD ll, bool real) {
			self_lat = ll.lat;
			self_lon = ll.lon;
			// A position that is not real moves the point but keeps the time of the last real fix.
			if (!real) {
				return;
			}
			self_when = clib.time ();
		}

		private class MyFeedbackPresenter : FeedbackPresenter {
			private LocationController outer;
			public MyFeedbackPresenter (LocationController outer) {
				this.outer = outer;
			}
		}
	}
} // namespace
