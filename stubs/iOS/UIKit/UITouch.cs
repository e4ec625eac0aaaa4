// Stand-in for UIKit's UITouch (iOS): one finger of a synthesised touch sequence.
using System;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	public enum UITouchPhase : long { Began, Moved, Stationary, Ended, Cancelled }

	public partial class UITouch : NSObject
	{
		internal CGPoint host_location, host_previous, host_start;	// in window coordinates

		public UIView View { get; internal set; }
		public UIWindow Window { get; internal set; }
		public double Timestamp { get; internal set; }
		public UITouchPhase Phase { get; internal set; }

		public CGPoint LocationInView (UIView view) { return view == null ? host_location : view.host_from_window (host_location); }
		public CGPoint PreviousLocationInView (UIView view) { return view == null ? host_previous : view.host_from_window (host_previous); }
	}
}
