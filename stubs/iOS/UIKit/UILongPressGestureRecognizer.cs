// Stand-in for UIKit's UILongPressGestureRecognizer (iOS): fingers held still for the minimum duration, then followed until lifted.
using System;
using Foundation;

namespace UIKit
{
	public partial class UILongPressGestureRecognizer : UIGestureRecognizer
	{
		NSTimer timer;

		public UILongPressGestureRecognizer () { }
		public UILongPressGestureRecognizer (Action action) : base (action) { }
		public UILongPressGestureRecognizer (Action<UILongPressGestureRecognizer> action) { AddTarget (() => action (this)); }

		public double MinimumPressDuration { get; set; } = 0.5;
		public nfloat AllowableMovement { get; set; } = 10;
		public nuint NumberOfTouchesRequired { get; set; } = 1;
		public nuint NumberOfTapsRequired { get; set; }

		public override void TouchesBegan (NSSet touches, UIEvent evt)
		{
			if (State != UIGestureRecognizerState.Possible)
				return;
			timer?.Invalidate ();
			timer = null;
			if (NumberOfTouches > (long)NumberOfTouchesRequired)
				State = UIGestureRecognizerState.Failed;
			else if (NumberOfTouches == (long)NumberOfTouchesRequired)
				timer = NSTimer.CreateScheduledTimer (MinimumPressDuration, t => {
					timer = null;
					if (State == UIGestureRecognizerState.Possible)
						State = UIGestureRecognizerState.Began;
				});
		}

		public override void TouchesMoved (NSSet touches, UIEvent evt)
		{
			if (State == UIGestureRecognizerState.Possible) {
				foreach (UITouch t in touches)
					if (Math.Abs (t.host_location.X - t.host_start.X) > AllowableMovement || Math.Abs (t.host_location.Y - t.host_start.Y) > AllowableMovement) {
						State = UIGestureRecognizerState.Failed;
						return;
					}
			} else
				State = UIGestureRecognizerState.Changed;
		}

		public override void TouchesEnded (NSSet touches, UIEvent evt)
		{
			State = State == UIGestureRecognizerState.Possible ? UIGestureRecognizerState.Failed : UIGestureRecognizerState.Ended;
		}

		public override void TouchesCancelled (NSSet touches, UIEvent evt)
		{
			State = State == UIGestureRecognizerState.Possible ? UIGestureRecognizerState.Failed : UIGestureRecognizerState.Cancelled;
		}

		public override void Reset ()
		{
			timer?.Invalidate ();
			timer = null;
			base.Reset ();
		}
	}
}
