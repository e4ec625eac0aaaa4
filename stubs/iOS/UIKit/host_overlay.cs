// Part of the UIKit stand-in: the full-window layer under an alert, action sheet or popover; it takes the touches outside them.
using System;
using Foundation;

namespace UIKit
{
	internal partial class host_overlay : UIView
	{
		readonly Action tapped;	// a tap outside what the overlay holds (null: such taps do nothing)

		public host_overlay (UIWindow window, Action tapped) : base (window.Bounds)
		{
			this.tapped = tapped;
			AutoresizingMask = UIViewAutoresizing.FlexibleDimensions;
			Opaque = false;
		}

		public override void TouchesBegan (NSSet touches, UIEvent evt) { }
		public override void TouchesMoved (NSSet touches, UIEvent evt) { }
		public override void TouchesCancelled (NSSet touches, UIEvent evt) { }
		public override void TouchesEnded (NSSet touches, UIEvent evt) { tapped?.Invoke (); }

		internal static UIWindow host_window (UIView view)
		{
			return view?.Window ?? UIApplication.SharedApplication.KeyWindow;
		}
	}

	// a panel (alert, sheet, popover frame) that keeps the touches on it from reaching the overlay
	public partial class host_panel : UIView
	{
		public override void TouchesBegan (NSSet touches, UIEvent evt) { }
		public override void TouchesMoved (NSSet touches, UIEvent evt) { }
		public override void TouchesCancelled (NSSet touches, UIEvent evt) { }
		public override void TouchesEnded (NSSet touches, UIEvent evt) { }
	}
}
