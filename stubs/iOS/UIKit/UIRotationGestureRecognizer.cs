// Stand-in for UIKit's UIRotationGestureRecognizer (iOS): two fingers turning; rotation of the line between them (radians) and its velocity.
using System;
using System.Linq;
using CoreGraphics;
using Foundation;
using iOSHost;

namespace UIKit
{
	public partial class UIRotationGestureRecognizer : UIGestureRecognizer
	{
		const double hysteresis = 0.09;
		double start_angle, ref_angle, ref_rotation, last_t, last_rotation;
		nfloat rotation;

		public UIRotationGestureRecognizer () { }
		public UIRotationGestureRecognizer (Action action) : base (action) { }
		public UIRotationGestureRecognizer (Action<UIRotationGestureRecognizer> action) { AddTarget (() => action (this)); }

		public nfloat Rotation {
			get { return rotation; }
			set { rotation = value; ref_rotation = value; ref_angle = angle (); last_rotation = value; }
		}
		public nfloat Velocity { get; private set; }

		bool active { get { return State == UIGestureRecognizerState.Began || State == UIGestureRecognizerState.Changed; } }

		UITouch[] fingers () { return host_touches.Where (t => t.Phase != UITouchPhase.Ended && t.Phase != UITouchPhase.Cancelled).Take (2).ToArray (); }

		double angle ()
		{
			var f = fingers ();
			return f.Length < 2 ? 0 : Math.Atan2 (f [1].host_location.Y - f [0].host_location.Y, f [1].host_location.X - f [0].host_location.X);
		}

		// the turn from a to b, in (-pi, pi]
		static double turn (double a, double b)
		{
			double d = b - a;
			while (d > Math.PI) d -= 2 * Math.PI;
			while (d <= -Math.PI) d += 2 * Math.PI;
			return d;
		}

		public override void TouchesBegan (NSSet touches, UIEvent evt)
		{
			if (fingers ().Length == 2 && !active) {
				start_angle = ref_angle = angle ();
				ref_rotation = last_rotation = 0;
				rotation = 0;
				last_t = MainLoop.now;
			}
		}

		public override void TouchesMoved (NSSet touches, UIEvent evt)
		{
			if (fingers ().Length < 2)
				return;
			double a = angle ();
			if (State == UIGestureRecognizerState.Possible) {
				if (Math.Abs (turn (start_angle, a)) <= hysteresis)
					return;
				rotation = (nfloat)turn (ref_angle, a);
				update_velocity ();
				State = UIGestureRecognizerState.Began;
			} else if (active) {
				rotation = (nfloat)(ref_rotation + turn (ref_angle, a));
				update_velocity ();
				State = UIGestureRecognizerState.Changed;
			}
		}

		void update_velocity ()
		{
			double now = MainLoop.now, dt = now - last_t;
			if (dt > 0)
				Velocity = (nfloat)((rotation - last_rotation) / dt);
			last_t = now;
			last_rotation = rotation;
		}

		public override void TouchesEnded (NSSet touches, UIEvent evt)
		{
			if (active)
				State = UIGestureRecognizerState.Ended;
			else if (fingers ().Length == 0)
				State = UIGestureRecognizerState.Failed;
		}

		public override void TouchesCancelled (NSSet touches, UIEvent evt)
		{
			State = active ? UIGestureRecognizerState.Cancelled : UIGestureRecognizerState.Failed;
		}

		public override void Reset ()
		{
			rotation = 0;
			Velocity = 0;
			base.Reset ();
		}
	}
}
