// Stand-in for UIKit's UITapGestureRecognizer (iOS): taps of N fingers, M times, each near the first and soon after the last.
using System;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	public partial class UITapGestureRecognizer : UIGestureRecognizer
	{
		internal const double host_tap_gap = 0.35;	// seconds between the taps of a multiple tap
		const double max_move = 10, max_spread = 45;
		int taps, fingers;
		CGPoint first;
		NSTimer timer;

		public UITapGestureRecognizer () { }
		public UITapGestureRecognizer (Action action) : base (action) { }
		public UITapGestureRecognizer (Action<UITapGestureRecognizer> action) { AddTarget (() => action (this)); }

		public nuint NumberOfTapsRequired { get; set; } = 1;
		public nuint NumberOfTouchesRequired { get; set; } = 1;

		public override void TouchesBegan (NSSet touches, UIEvent evt)
		{
			stop_timer ();
			var p = host_centroid ();
			if (taps == 0 && fingers == 0)
				first = p;
			else if (Math.Abs (p.X - first.X) > max_spread || Math.Abs (p.Y - first.Y) > max_spread) {
				State = UIGestureRecognizerState.Failed;
				return;
			}
			fingers = Math.Max (fingers, host_touches.Count);
			if (fingers > (int)NumberOfTouchesRequired)
				State = UIGestureRecognizerState.Failed;
		}

		public override void TouchesMoved (NSSet touches, UIEvent evt)
		{
			foreach (UITouch t in touches) {
				var d = t.host_location;
				var s = t.host_start;
				if (Math.Abs (d.X - s.X) > max_move || Math.Abs (d.Y - s.Y) > max_move) {
					State = UIGestureRecognizerState.Failed;
					return;
				}
			}
		}

		public override void TouchesEnded (NSSet touches, UIEvent evt)
		{
			if (host_touches.Exists (t => t.Phase != UITouchPhase.Ended && t.Phase != UITouchPhase.Cancelled))
				return;	// not all fingers are up yet
			if (fingers != (int)NumberOfTouchesRequired) {
				State = UIGestureRecognizerState.Failed;
				return;
			}
			fingers = 0;
			if (++taps >= (int)NumberOfTapsRequired) {
				State = UIGestureRecognizerState.Recognized;
				return;
			}
			host_waiting = true;
			timer = NSTimer.CreateScheduledTimer (host_tap_gap, t => {
				timer = null;
				if (State == UIGestureRecognizerState.Possible)
					State = UIGestureRecognizerState.Failed;
			});
		}

		public override void TouchesCancelled (NSSet touches, UIEvent evt) { State = UIGestureRecognizerState.Failed; }

		void stop_timer ()
		{
			timer?.Invalidate ();
			timer = null;
		}

		public override void Reset ()
		{
			stop_timer ();
			taps = fingers = 0;
			base.Reset ();
		}
	}
}
