// Stand-in for UIKit's UIScreenEdgePanGestureRecognizer (iOS): a pan that starts at one of the given edges of the screen.
using System;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	[Flags]
	public enum UIRectEdge : ulong { None = 0, Top = 1, Left = 2, Bottom = 4, Right = 8, All = 15 }

	public partial class UIScreenEdgePanGestureRecognizer : UIPanGestureRecognizer
	{
		const double margin = 20;
		CGPoint start;

		public UIScreenEdgePanGestureRecognizer () { }
		public UIScreenEdgePanGestureRecognizer (Action action) : base (action) { }

		public UIRectEdge Edges { get; set; }

		public override void TouchesBegan (NSSet touches, UIEvent evt)
		{
			if ((long)NumberOfTouches == (long)touches.Count)	// the first fingers of this gesture
				start = host_centroid ();
			base.TouchesBegan (touches, evt);
		}

		// it begins only from a touch that came down within a few points of an edge, moving away from it
		internal override bool host_may_begin (CGPoint c)
		{
			var s = UIScreen.MainScreen.Bounds;
			return (Edges.HasFlag (UIRectEdge.Left) && start.X <= margin && c.X > start.X)
				|| (Edges.HasFlag (UIRectEdge.Right) && start.X >= s.Width - margin && c.X < start.X)
				|| (Edges.HasFlag (UIRectEdge.Top) && start.Y <= margin && c.Y > start.Y)
				|| (Edges.HasFlag (UIRectEdge.Bottom) && start.Y >= s.Height - margin && c.Y < start.Y);
		}
	}
}
