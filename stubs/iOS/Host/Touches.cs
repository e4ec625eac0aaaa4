// Stand-in for iOS's touch delivery: hit testing, the gesture recognisers along the way, then the views' touch handlers.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using UIKit;

namespace iOSHost
{
	public static partial class Touches
	{
		class Info
		{
			public UIView view;
			public readonly List<UIGestureRecognizer> recognizers = new List<UIGestureRecognizer> ();
			public bool view_began, view_done;
			public readonly List<(UITouchPhase phase, UIEvent evt)> pending = new List<(UITouchPhase, UIEvent)> ();
		}

		static readonly Dictionary<UITouch, Info> infos = new Dictionary<UITouch, Info> ();
		static readonly List<UIGestureRecognizer> active = new List<UIGestureRecognizer> ();
		static readonly List<UITouch> down = new List<UITouch> ();
		static bool settling, dispatching;

		public static bool busy { get { return down.Count > 0 || active.Any (r => r.host_waiting); } }

		static bool over (UIGestureRecognizer r)
		{
			var s = r.State;
			return s == UIGestureRecognizerState.Ended || s == UIGestureRecognizerState.Cancelled || s == UIGestureRecognizerState.Failed;
		}

		// new fingers come down at these window points
		public static UITouch[] begin (params CGPoint[] points)
		{
			var window = UIApplication.SharedApplication.Windows.LastOrDefault (w => !w.Hidden && w == UIApplication.SharedApplication.KeyWindow)
				?? UIApplication.SharedApplication.Windows.LastOrDefault (w => !w.Hidden);
			var evt = new UIEvent { Timestamp = MainLoop.now };
			var touches = new List<UITouch> ();
			foreach (var p in points) {
				var t = new UITouch { Window = window, Timestamp = evt.Timestamp, Phase = UITouchPhase.Began };
				t.host_location = t.host_previous = t.host_start = p;
				var info = new Info ();
				infos [t] = info;
				down.Add (t);
				touches.Add (t);
				info.view = window?.HitTest (p, evt);
				t.View = info.view;
				for (var v = info.view; v != null; v = v.Superview)
					foreach (var r in v.GestureRecognizers) {
						if (!r.Enabled || over (r) || (r.Delegate != null && !r.Delegate.ShouldReceiveTouch (r, t)))
							continue;
						info.recognizers.Add (r);
						r.host_touches.Add (t);
						if (!active.Contains (r))
							active.Add (r);
					}
			}
			dispatch (UITouchPhase.Began, touches, evt);
			return touches.ToArray ();
		}

		// the fingers move to these window points
		public static void move (UITouch[] touches, CGPoint[] points)
		{
			var evt = new UIEvent { Timestamp = MainLoop.now };
			for (int i = 0; i < touches.Length; i++) {
				var t = touches [i];
				t.host_previous = t.host_location;
				t.host_location = points [i];
				t.Timestamp = evt.Timestamp;
				t.Phase = UITouchPhase.Moved;
			}
			dispatch (UITouchPhase.Moved, touches.ToList (), evt);
		}

		// the fingers lift
		public static void end (UITouch[] touches)
		{
			var evt = new UIEvent { Timestamp = MainLoop.now };
			foreach (var t in touches) {
				t.host_previous = t.host_location;
				t.Timestamp = evt.Timestamp;
				t.Phase = UITouchPhase.Ended;
			}
			dispatch (UITouchPhase.Ended, touches.ToList (), evt);
			foreach (var t in touches) {
				down.Remove (t);
				foreach (var r in active)
					r.host_touches.Remove (t);
			}
			settle ();
		}

		static void dispatch (UITouchPhase phase, List<UITouch> touches, UIEvent evt)
		{
			foreach (var t in down)
				if (!touches.Contains (t))
					t.Phase = UITouchPhase.Stationary;
			// the recognisers first
			dispatching = true;
			try {
				dispatch_recognizers (phase, touches, evt);
			} finally {
				dispatching = false;
			}
			// then the views, unless a recogniser holds the touches back or has taken them
			foreach (var t in touches) {
				var info = infos [t];
				if (!info.view_done)
					info.pending.Add ((phase, evt));
			}
			settle ();
		}

		static void dispatch_recognizers (UITouchPhase phase, List<UITouch> touches, UIEvent evt)
		{
			foreach (var r in active.ToArray ()) {
				if (over (r) || !r.Enabled)
					continue;
				var mine = touches.Where (t => r.host_touches.Contains (t)).ToArray ();
				if (mine.Length == 0)
					continue;
				var set = new NSSet (mine);
				switch (phase) {
				case UITouchPhase.Began: r.TouchesBegan (set, evt); break;
				case UITouchPhase.Moved: r.TouchesMoved (set, evt); break;
				case UITouchPhase.Ended: r.TouchesEnded (set, evt); break;
				default: r.TouchesCancelled (set, evt); break;
				}
				dispatching = false;
				settle ();
				dispatching = true;
			}
		}

		static bool simultaneous (UIGestureRecognizer a, UIGestureRecognizer b)
		{
			return (a.Delegate != null && a.Delegate.ShouldRecognizeSimultaneously (a, b))
				|| (b.Delegate != null && b.Delegate.ShouldRecognizeSimultaneously (b, a));
		}

		// a recogniser's State was set: settled at once unless the host is in the middle of settling
		internal static void state_set (UIGestureRecognizer r)
		{
			if (!active.Contains (r))
				return;
			if (!settling && !dispatching)
				settle ();	// set by a timer or by an action: settled at once
		}

		// sends the actions of the recognisers whose state changed, lets one prevent another, then delivers the views' touches
		static void settle ()
		{
			if (settling)
				return;
			settling = true;
			try {
				bool again = true;
				while (again) {
					again = false;
					foreach (var r in active.ToArray ()) {
						if (!r.host_dirty)
							continue;
						again = true;
						r.host_dirty = false;
						var s = r.State;
						bool recognized = s == UIGestureRecognizerState.Began || s == UIGestureRecognizerState.Ended;
						if (recognized && r.host_reported == UIGestureRecognizerState.Possible) {
							if (active.Any (o => o != r && (o.State == UIGestureRecognizerState.Began || o.State == UIGestureRecognizerState.Changed) && !simultaneous (r, o))) {
								r.host_force (UIGestureRecognizerState.Failed);
								r.host_reported = UIGestureRecognizerState.Failed;
								continue;
							}
							foreach (var o in active)
								if (o != r && o.State == UIGestureRecognizerState.Possible && !simultaneous (r, o))
									o.host_force (UIGestureRecognizerState.Failed);
							if (r.CancelsTouchesInView)
								cancel_in_view (r.host_touches.ToArray ());
						}
						if (s == UIGestureRecognizerState.Failed) {
							r.host_reported = s;
							continue;
						}
						if (s != UIGestureRecognizerState.Possible) {
							r.host_reported = s;
							r.host_send_actions ();
						}
					}
				}
				deliver_views ();
				if (down.Count == 0)
					finish ();
			} finally {
				settling = false;
			}
		}

		// the views of touches that a recogniser has taken get TouchesCancelled, if they had begun
		static void cancel_in_view (IEnumerable<UITouch> touches)
		{
			var begun = new List<UITouch> ();
			foreach (var t in touches) {
				var info = infos [t];
				if (info.view_done)
					continue;
				info.view_done = true;
				info.pending.Clear ();
				if (info.view_began && info.view != null)
					begun.Add (t);
			}
			foreach (var g in begun.GroupBy (t => infos [t].view))
				g.Key.TouchesCancelled (new NSSet (g.ToArray ()), new UIEvent { Timestamp = MainLoop.now });
		}

		static bool held (Info info, UITouchPhase phase, bool fingers_down)
		{
			foreach (var r in info.recognizers) {
				if (r.State != UIGestureRecognizerState.Possible || !(fingers_down || r.host_waiting))
					continue;
				if (phase == UITouchPhase.Began || phase == UITouchPhase.Moved ? r.DelaysTouchesBegan : phase == UITouchPhase.Ended && r.DelaysTouchesEnded)
					return true;
			}
			return false;
		}

		// hands the views their touches in order, as far as no recogniser holds them back; a view gets its touches of one event together
		static void deliver_views ()
		{
			while (true) {
				var heads = infos.Where (kv => !kv.Value.view_done && kv.Value.pending.Count > 0 && !held (kv.Value, kv.Value.pending [0].phase, down.Contains (kv.Key)))
					.Select (kv => (t: kv.Key, info: kv.Value, head: kv.Value.pending [0])).ToList ();
				if (heads.Count == 0)
					return;
				var first = heads.OrderBy (h => h.head.evt.Timestamp).First ();
				var group = heads.Where (h => h.head.evt == first.head.evt && h.head.phase == first.head.phase && h.info.view == first.info.view).ToList ();
				var phase = first.head.phase;
				foreach (var h in group) {
					h.info.pending.RemoveAt (0);
					if (phase == UITouchPhase.Began)
						h.info.view_began = true;
					else if (phase != UITouchPhase.Moved)
						h.info.view_done = true;
				}
				var v = first.info.view;
				if (v == null)
					continue;
				var saved = group.Select (h => h.t.Phase).ToArray ();
				foreach (var h in group)
					h.t.Phase = phase;
				var set = new NSSet (group.Select (h => (NSObject)h.t).ToArray ());
				var evt = first.head.evt;
				switch (phase) {
				case UITouchPhase.Began: v.TouchesBegan (set, evt); break;
				case UITouchPhase.Moved: v.TouchesMoved (set, evt); break;
				case UITouchPhase.Ended: v.TouchesEnded (set, evt); break;
				default: v.TouchesCancelled (set, evt); break;
				}
				for (int i = 0; i < group.Count; i++)
					group [i].t.Phase = saved [i];
			}
		}

		// all fingers are up: the recognisers that are done are reset, the touches forgotten
		static void finish ()
		{
			foreach (var r in active.ToArray ()) {
				if (r.host_waiting && r.State == UIGestureRecognizerState.Possible)
					continue;
				active.Remove (r);
				r.host_touches.Clear ();
				r.Reset ();
				r.host_force (UIGestureRecognizerState.Possible);
				r.host_reported = UIGestureRecognizerState.Possible;
			}
			deliver_views ();
			foreach (var t in infos.Keys.ToArray ())
				if (!down.Contains (t) && (infos [t].view_done || infos [t].pending.Count == 0) && !infos [t].recognizers.Any (r => active.Contains (r)))
					infos.Remove (t);
		}
	}
}
