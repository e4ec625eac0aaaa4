/*
 * Gathers touch points into strokes, scores them against four gesture templates and reports
 * progress through two callbacks. After init loads the templates, set_active switches input on,
 * add_point appends points, and end_stroke scores the stroke and resets all buffers. Status
 * messages go out through the pre-action callback with xresult naming the event. A good match runs
 * the final action at once, or after a countdown timer when SceneController.gesture_training is
 * set.
 */
using System;
using Recognizer;
using Recognizer.NDollar;
using System.Collections.Generic;
using Foundation;
using OpenTK;

namespace LordaRel.IOSLib
{
	/// <summary>
	/// Collects touch points into strokes and matches them against stored gestures
	/// </summary>
	public class MGestureRecognizer
	{
		/// <summary>
		/// Called for each status event, with xresult holding the event name only during the call.
		/// </summary>
		private Action<MGestureRecognizer> _preaction;
		private Action<MGestureRecognizer> _action;

		public bool active = false;
		public NBestList result;
		public string xresult;

		private GeometricRecognizer _rec;
		private List<PointR> _points;
		private List<List<PointR>> _strokes;
		private List<int> _numPtsInStroke;
		private List<PointR> _curStroke;

		private NSTimer end_timer;
		public int end_count;
		private int last_addition;

		public MGestureRecognizer (Action<MGestureRecognizer> preaction, Action<MGestureRecognizer> action) {
			_preaction = preaction;
			_action = action;
		}

		/// <summary>
		/// Must run before add_point, end_stroke or clear, since they use the lists created here.
		/// </summary>
		public void init() {
			_rec = new GeometricRecognizer();
			_points = new List<PointR>(256);
			_strokes = new List<List<PointR>>(5);
			_numPtsInStroke = new List<int>();

			_rec.LoadGesture(MainSpace.App.resource("v.xml"));
			_rec.LoadGesture(MainSpace.App.resource("c.xml"));
			_rec.LoadGesture(MainSpace.App.resource("s.xml"));
			_rec.LoadGesture(MainSpace.App.resource("w.xml"));
		}
			
		public bool add_point (Vector2 curLocation) {
			if (!active) {
				return false;
			}

			var now = Environment.TickCount;

			// A gap of 500 ms or more sends a pause hint. Pushing last_addition 2000 ms ahead
			// makes the next difference negative, so that point counts as continuous.
			if (now - last_addition < 500) {
				last_addition = now;
			} else {
				gesture_pre ("gesture_pausehints");
				last_addition = now+2000;
			}

			// Y is stored negated, with the tick count as the point's time.
			_points.Add(new PointR(curLocation.X, -curLocation.Y, now));

			if (SceneController.gesture_training) { prerecognize(); }

			return true;
		}

		public void set_active(bool enable) {

			this.active = enable;
			this.last_addition = Environment.TickCount;

			if (SceneController.gesture_training && enable == true) {
				gesture_pre ("gesture_showhints");
			}
		}

		public bool end_stroke() {

			if (!active) {
				return false;
			}
			if (_numPtsInStroke.Count == 0) {
				_numPtsInStroke.Add(_points.Count);
			} else {
				_numPtsInStroke.Add (_points.Count - _numPtsInStroke[_numPtsInStroke.Count - 1]);
			}

			// Stores a copy, so the clear below does not empty the stored stroke.
			_strokes.Add (new List<PointR>(_points));


			recognize ();
			clear ();

			return true;

		}

		private void prerecognize() {
			if (_points.Count < 5) { return; }
			var pts = new List<PointR>();
			foreach (var l in _strokes) {
				pts.AddRange (l);
			}
			pts.AddRange (new List<PointR>(_points));

			// The points still being drawn count as one more stroke on top of the finished ones.
			result = _rec.Recognize(pts, _strokes.Count+1);
			gesture_pre ("gesture_prematch"); //pre match
		}

		private void recognize() {
			if (_points.Count < 5) { return; }

			if (_rec.NumGestures == 0) { return; }

			var pts = new List<PointR>();
			foreach (var l in _strokes) {
				pts.AddRange (l);
			}

			result = _rec.Recognize(pts, _strokes.Count);

			// Training needs a score of 0.68 and normal play 0.6, so a score of 0.65 fails in
			// training but runs the action in play.
			if (result.Score < 0.68 && SceneController.gesture_training) {
				gesture_pre ("gesture_nomatch"); //likely no match
			} else if (result.Score < 0.6 && !SceneController.gesture_training) {
				gesture_pre ("gesture_nomatch"); //likely no match
			} else if (SceneController.gesture_training) {
				gesture_pre ("gesture_match"); //likely match
				end_timer_stop();
				end_count = 2; //two second countdown
				end_timer = NSTimer.CreateRepeatingScheduledTimer (new TimeSpan (0, 0, 0, 0, 1000), (obj) => {
					end_update();
				});
				// Fire runs one tick at once (end_count 2→1), then ticks bring it to 0 and -1. The
				// action runs at -1, about two seconds later.
				end_timer.Fire ();
			} else {
				_action(this);
			}
		}

		private void end_update() {
			gesture_pre ("gesture_countdown");
			end_count--;
			if (end_count < 0) {
				_action (this);
				end_timer_stop ();
				return;
			}
		}

		private void end_timer_stop() {
			if (end_timer == null) { return; }
			end_timer.Invalidate ();
			end_timer = null;
		}

		public void cancel () {
			end_timer_stop ();
		}

		//The action to perform before the result is returned

		private void gesture_pre(string type) {
			xresult = type;
			_preaction (this);
			xresult = null;
		}

		#region State

		public void clear() {
			_points.Clear();
			_strokes.Clear();
			_numPtsInStroke.Clear();
		}

		/// <summary>
		/// Finished strokes come first, then the points of the stroke still in progress.
		/// </summary>
		public List<PointR> the_points() {
			var pts = new List<PointR>();
			foreach (var l in _strokes) {
				pts.AddRange (l);
			}
			pts.AddRange (new List<PointR>(_points));

			return pts;
		}

		public List<PointR> gesture_points(int i) {
			var gest = _rec.Gestures [i] as Multistroke;
			return gest.OriginalGesture.Points;
		}

		#endregion
	}
}
