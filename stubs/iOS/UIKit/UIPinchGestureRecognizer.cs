// Stand-in for UIKit's UIPinchGestureRecognizer (iOS): two fingers moving apart or together; scale of their distance and its velocity.
using System;
using System.Linq;
using CoreGraphics;
using Foundation;
using iOSHost;

namespace UIKit
{
	public partial class UIPinchGestureRecognizer : UIGestureRecognizer
	{
		const double hysteresis = 8;
		double start_distance, ref_distance, ref_scale = 1, last_t, last_scale = 1;
		nfloat scale = 1;

		public UIPinchGestureRecognizer () { }
		public UIPinchGestureRecognizer (Action action) : base (action) { }
		public UIPinchGestureRecognizer (Action<UIPinchGestureRecognizer> action) { AddTarget (() => action (this)); }

		// setting the scale makes the present spread of the fingers count as that scale
		public nfloat Scale {
			get { return scale; }
			set { scale = value; ref_scale = value; ref_distance = distance (); last_scale = value; }
		}
		public nfloat Velocity { get; private set; }

		bool active { get { return State == UIGestureRecognizerState.Began || State == UIGestureRecognizerState.Changed; } }

		internal UITouch[] host_fingers () { return host_touches.Where (t => t.Phase != UITouchPhase.Ended && t.Phase != UITouchPhase.Cancelled).Take (2).ToArray (); }

		double distance ()
		{
			var f = host_fingers ();
			return f.Length < 2 ? 0 : Math.Sqrt (Math.Pow (f [0].host_location.X - f [1].host_location.X, 2) + Math.Pow (f [0].host_location.Y - f [1].host_location.Y, 2));
		}

		public override void TouchesBegan (NSSet touches, UIEvent evt)
		{
			if (host_fingers ().Length == 2 && !active) {
				start_distance = ref_distance = distance ();
				ref_scale = last_scale = 1;
				scale = 1;
				last_t = MainLoop.now;
			}
		}

		public override void TouchesMoved (NSSet touches, UIEvent evt)
		{
			double d = distance ();
			if (d == 0 || ref_distance == 0)
				return;
			if (State == UIGestureRecognizerState.Possible) {
				if (Math.Abs (d - start_distance) <= hysteresis)
					return;
				scale = (nfloat)(d / ref_distance);
				update_velocity ();
				State = UIGestureRecognizerState.Began;
			} else if (active) {
				scale = (nfloat)(ref_scale * d / ref_distance);
				update_velocity ();
				State = UIGestureRecognizerState.Changed;
			}
		}

		void update_velocity ()
		{
			double now = MainLoop.now, dt = now - last_t;
			if (dt > 0)
				Velocity = (nfloat)((scale - last_scale) / dt);
			last_t = now;
			last_scale = scale;
		}

		public override void TouchesEnded (NSSet touches, UIEvent evt)
		{
			if (active)
				State = UIGestureRecognizerState.Ended;
			else if (host_fingers ().Length == 0)
				State = UIGestureRecognizerState.Failed;
		}

		public override void TouchesCancelled (NSSet touches, UIEvent evt)
		{
			State = active ? UIGestureRecognizerState.Cancelled : UIGestureRecognizerState.Failed;
		}

		public override void Reset ()
		{
			scale = 1;
			Velocity = 0;
			ref_distance = start_distance = 0;
			base.Reset ();
		}
	}
}
