// Stand-in for UIKit's UIGestureRecognizer (iOS): state, targets, delegate and the touches the host hands it.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using iOSHost;

namespace UIKit
{
	public enum UIGestureRecognizerState : long { Possible, Began, Changed, Ended, Cancelled, Failed, Recognized = Ended }

	public partial class UIGestureRecognizer : NSObject
	{
		readonly List<Action> targets = new List<Action> ();
		UIGestureRecognizerState state;
		bool enabled = true;
		internal readonly List<UITouch> host_touches = new List<UITouch> ();
		internal UIGestureRecognizerState host_reported;	// the state when actions were last sent
		internal bool host_dirty;
		internal bool host_waiting;	// wants more touches after all have ended (a tap waiting for its next tap)
		CGPoint last_location;

		public UIGestureRecognizer () { }
		public UIGestureRecognizer (Action action) { AddTarget (action); }

		public void AddTarget (Action action) { targets.Add (action); }

		public UIView View { get; private set; }
		internal void host_set_view (UIView v) { View = v; }

		public virtual UIGestureRecognizerState State {
			get { return state; }
			set {
				state = value;
				host_dirty = true;
				if (value != UIGestureRecognizerState.Possible)
					host_waiting = false;
				Touches.state_set (this);
			}
		}

		// the host's own change of state, with no action sent (failure forced by another recogniser, reset)
		internal void host_force (UIGestureRecognizerState s)
		{
			state = s;
			host_dirty = false;
			host_waiting = false;
		}

		public virtual bool Enabled {
			get { return enabled; }
			set {
				enabled = value;
				if (!value && (state == UIGestureRecognizerState.Began || state == UIGestureRecognizerState.Changed))
					State = UIGestureRecognizerState.Cancelled;
			}
		}

		public bool CancelsTouchesInView { get; set; } = true;
		public bool DelaysTouchesBegan { get; set; }
		public bool DelaysTouchesEnded { get; set; } = true;
		public UIGestureRecognizerDelegate Delegate { get; set; }

		public virtual nint NumberOfTouches { get { return host_touches.Count; } }

		internal CGPoint host_centroid ()
		{
			if (host_touches.Count > 0)
				last_location = new CGPoint (host_touches.Average (t => (double)t.host_location.X), host_touches.Average (t => (double)t.host_location.Y));
			return last_location;
		}

		public virtual CGPoint LocationInView (UIView view)
		{
			var p = host_centroid ();
			return view == null ? p : view.host_from_window (p);
		}

		public virtual CGPoint LocationOfTouch (nint touchIndex, UIView view)
		{
			if (touchIndex < 0 || touchIndex >= host_touches.Count)
				throw new ArgumentOutOfRangeException (nameof (touchIndex));
			return host_touches [(int)touchIndex].LocationInView (view);
		}

		internal void host_send_actions ()
		{
			foreach (var a in targets.ToArray ())
				a ();
		}

		public virtual void Reset () { }
		public virtual void TouchesBegan (NSSet touches, UIEvent evt) { }
		public virtual void TouchesMoved (NSSet touches, UIEvent evt) { }
		public virtual void TouchesEnded (NSSet touches, UIEvent evt) { }
		public virtual void TouchesCancelled (NSSet touches, UIEvent evt) { }

	}

	public partial class UIGestureRecognizerDelegate : NSObject
	{
		public virtual bool ShouldReceiveTouch (UIGestureRecognizer recognizer, UITouch touch) { return true; }
		public virtual bool ShouldRecognizeSimultaneously (UIGestureRecognizer gestureRecognizer, UIGestureRecognizer otherGestureRecognizer) { return false; }
	}
}
