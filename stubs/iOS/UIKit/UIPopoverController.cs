// Stand-in for UIKit's UIPopoverController (iOS): its content controller's view in a panel beside the anchor rect, over the window; a tap outside dismisses it.
using System;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	[Flags]
	public enum UIPopoverArrowDirection : ulong { Up = 1, Down = 2, Left = 4, Right = 8, Any = Up | Down | Left | Right }

	public partial class UIPopoverController : NSObject
	{
		host_overlay overlay;
		host_panel panel;

		public UIPopoverController (UIViewController viewController) { ContentViewController = viewController; }

		public UIViewController ContentViewController { get; private set; }
		public virtual UIColor BackgroundColor { get; set; } = UIColor.White;

		public virtual void PresentFromRect (CGRect rect, UIView view, UIPopoverArrowDirection arrowDirections, bool animated)
		{
			var window = host_overlay.host_window (view);
			if (window == null)
				return;
			var content = ContentViewController.View;
			if (overlay == null) {
				overlay = new host_overlay (window, () => Dismiss (true));
				panel = new host_panel { BackgroundColor = BackgroundColor };
				overlay.AddSubview (panel);
				var f = content.Frame;
				panel.Frame = new CGRect (0, 0, f.Width, f.Height);
				content.Frame = panel.Bounds;
				content.AutoresizingMask = UIViewAutoresizing.FlexibleDimensions;
				panel.AddSubview (content);
				window.AddSubview (overlay);	// the content appears (and may ask for its size) here
			}
			// the size the content asks for, else that of its view when it is smaller than the window
			var size = ContentViewController.PreferredContentSize;
			if (size.Width <= 0 || size.Height <= 0) {
				size = content.Frame.Size;
				if (size.Width >= window.Bounds.Width || size.Height >= window.Bounds.Height)
					size = new CGSize (320, window.Bounds.Height - 40);
			}
			var a = view == null ? rect : view.ConvertRectToView (rect, null);
			nfloat x, y, gap = 10;
			if (arrowDirections == UIPopoverArrowDirection.Left) { x = a.Right + gap; y = a.GetMidY () - size.Height / 2; }
			else if (arrowDirections == UIPopoverArrowDirection.Right) { x = a.Left - gap - size.Width; y = a.GetMidY () - size.Height / 2; }
			else if (arrowDirections == UIPopoverArrowDirection.Up) { x = a.GetMidX () - size.Width / 2; y = a.Bottom + gap; }
			else if (arrowDirections == UIPopoverArrowDirection.Down) { x = a.GetMidX () - size.Width / 2; y = a.Top - gap - size.Height; }
			else { x = a.GetMidX () - size.Width / 2; y = a.GetMidY () - size.Height / 2; }
			var w = window.Bounds;
			x = (nfloat)Math.Max (gap, Math.Min ((double)x, (double)(w.Width - gap - size.Width)));
			y = (nfloat)Math.Max (gap + 10, Math.Min ((double)y, (double)(w.Height - gap - size.Height)));
			panel.Frame = new CGRect (x, y, size.Width, size.Height);
		}

		public virtual void Dismiss (bool animated)
		{
			if (overlay == null)
				return;
			var o = overlay;
			overlay = null;
			o.RemoveFromSuperview ();
			ContentViewController.View.RemoveFromSuperview ();
			panel = null;
		}
	}

	public partial class UIPopoverControllerDelegate : NSObject
	{
		public virtual void WillReposition (UIPopoverController popoverController, ref CGRect rect, ref UIView view) { }
	}
}
