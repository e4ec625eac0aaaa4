// Stand-in for UIKit's UIPanGestureRecognizer (iOS): fingers dragged past a few points; translation and velocity of their centroid.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using iOSHost;

namespace UIKit
{
	public partial class UIPanGestureRecognizer : UIGestureRecognizer
	{
		const double hysteresis = 10, velocity_window = 0.1;
		CGPoint anchor, last_centroid, velocity;	// window coordinates
		int last_count;
		readonly List<(double t, CGPoint p)> samples = new List<(double, CGPoint)> ();

		public UIPanGestureRecognizer () { }
		public UIPanGestureRecognizer (Action action) : base (action) { }
		public UIPanGestureRecognizer (Action<UIPanGestureRecognizer> action) { AddTarget (() => action (this)); }

		public nuint MinimumNumberOfTouches { get; set; } = 1;
		public nuint MaximumNumberOfTouches { get; set; } = nuint.MaxValue;

		bool active { get { return State == UIGestureRecognizerState.Began || State == UIGestureRecognizerState.Changed; } }
		int down { get { return host_touches.Count (t => t.Phase != UITouchPhase.Ended && t.Phase != UITouchPhase.Cancelled); } }

		// the centroid of the fingers down; a finger coming or going moves the anchor, not the translation
		CGPoint track ()
		{
			var fingers = host_touches.Where (t => t.Phase != UITouchPhase.Ended && t.Phase != UITouchPhase.Cancelled).ToList ();
			if (fingers.Count == 0)
				return last_centroid;
			var c = new CGPoint (fingers.Average (t => (double)t.host_location.X), fingers.Average (t => (double)t.host_location.Y));
			if (last_count == 0)
				anchor = c;
			else if (fingers.Count != last_count) {
				anchor = new CGPoint (anchor.X + c.X - last_centroid.X, anchor.Y + c.Y - last_centroid.Y);
				samples.Clear ();
			}
			last_count = fingers.Count;
			last_centroid = c;
			double now = MainLoop.now;
			samples.Add ((now, c));
			while (samples.Count > 2 && samples [1].t <= now - velocity_window)
				samples.RemoveAt (0);
			if (samples.Count >= 2) {
				var a = samples [0];
				double dt = now - a.t;
				if (dt > 0)
					velocity = new CGPoint ((c.X - a.p.X) / dt, (c.Y - a.p.Y) / dt);
			}
			return c;
		}

		public override void TouchesBegan (NSSet touches, UIEvent evt)
		{
			track ();
			if (!active && (nuint)down > MaximumNumberOfTouches)
				State = UIGestureRecognizerState.Failed;
		}

		public override void TouchesMoved (NSSet touches, UIEvent evt)
		{
			var c = track ();
			if (active)
				State = UIGestureRecognizerState.Changed;
			else if (State == UIGestureRecognizerState.Possible && host_may_begin (c) && (nuint)down >= MinimumNumberOfTouches && (nuint)down <= MaximumNumberOfTouches
				&& Math.Sqrt (Math.Pow (c.X - anchor.X, 2) + Math.Pow (c.Y - anchor.Y, 2)) > hysteresis)
				State = UIGestureRecognizerState.Began;
		}

		internal virtual bool host_may_begin (CGPoint centroid) { return true; }

		public override void TouchesEnded (NSSet touches, UIEvent evt)
		{
			int left = down;
			last_count = left;
			if (left > 0 && (nuint)left >= MinimumNumberOfTouches) {
				track ();	// re-anchor on the fingers still down
				return;
			}
			State = active ? UIGestureRecognizerState.Ended : UIGestureRecognizerState.Failed;
		}

		public override void TouchesCancelled (NSSet touches, UIEvent evt)
		{
			State = active ? UIGestureRecognizerState.Cancelled : UIGestureRecognizerState.Failed;
		}

		public override void Reset ()
		{
			samples.Clear ();
			last_count = 0;
			velocity = new CGPoint ();
			base.Reset ();
		}

		static CGPoint vector_in (UIView view, CGPoint from, CGPoint to)
		{
			if (view != null) {
				from = view.host_from_window (from);
				to = view.host_from_window (to);
			}
			return new CGPoint (to.X - from.X, to.Y - from.Y);
		}

		public virtual CGPoint TranslationInView (UIView view) { return vector_in (view, anchor, last_centroid); }
		public virtual CGPoint VelocityInView (UIView view) { return vector_in (view, new CGPoint (), velocity); }

		public virtual void SetTranslation (CGPoint translation, UIView view)
		{
			var c = view == null ? last_centroid : view.host_from_window (last_centroid);
			var a = new CGPoint (c.X - translation.X, c.Y - translation.Y);
			anchor = view == null ? a : view.host_to_window (a);
		}
	}
}
