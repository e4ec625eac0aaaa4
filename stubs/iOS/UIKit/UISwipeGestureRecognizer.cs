// Stand-in for UIKit's UISwipeGestureRecognizer (iOS): a quick stroke far enough in one of the allowed directions.
using System;
using System.Linq;
using CoreGraphics;
using Foundation;
using iOSHost;

namespace UIKit
{
	[Flags]
	public enum UISwipeGestureRecognizerDirection : ulong { Right = 1, Left = 2, Up = 4, Down = 8 }

	public partial class UISwipeGestureRecognizer : UIGestureRecognizer
	{
		const double min_distance = 50, max_time = 0.5, max_off_axis = 0.5;
		double start_t;
		CGPoint start;

		public UISwipeGestureRecognizer () { }
		public UISwipeGestureRecognizer (Action action) : base (action) { }
		public UISwipeGestureRecognizer (Action<UISwipeGestureRecognizer> action) { AddTarget (() => action (this)); }

		public UISwipeGestureRecognizerDirection Direction { get; set; } = UISwipeGestureRecognizerDirection.Right;
		public nuint NumberOfTouchesRequired { get; set; } = 1;

		public override void TouchesBegan (NSSet touches, UIEvent evt)
		{
			if (host_touches.Count > (int)NumberOfTouchesRequired) {
				State = UIGestureRecognizerState.Failed;
				return;
			}
			start = host_centroid ();
			start_t = MainLoop.now;
		}

		public override void TouchesMoved (NSSet touches, UIEvent evt)
		{
			if (State != UIGestureRecognizerState.Possible || host_touches.Count != (int)NumberOfTouchesRequired)
				return;
			var c = host_centroid ();
			if (MainLoop.now - start_t > max_time) {
				State = UIGestureRecognizerState.Failed;
				return;
			}
			nfloat dx = c.X - start.X, dy = c.Y - start.Y;
			bool horizontal = Math.Abs (dx) >= Math.Abs (dy);
			double along = horizontal ? Math.Abs (dx) : Math.Abs (dy), across = horizontal ? Math.Abs (dy) : Math.Abs (dx);
			var dir = horizontal ? (dx > 0 ? UISwipeGestureRecognizerDirection.Right : UISwipeGestureRecognizerDirection.Left)
				: (dy > 0 ? UISwipeGestureRecognizerDirection.Down : UISwipeGestureRecognizerDirection.Up);
			if (along < min_distance)
				return;
			State = (Direction & dir) != 0 && across <= along * max_off_axis ? UIGestureRecognizerState.Recognized : UIGestureRecognizerState.Failed;
		}

		public override void TouchesEnded (NSSet touches, UIEvent evt)
		{
			if (State == UIGestureRecognizerState.Possible)
				State = UIGestureRecognizerState.Failed;
		}

		public override void TouchesCancelled (NSSet touches, UIEvent evt) { State = UIGestureRecognizerState.Failed; }
	}
}
