// Stand-in for UIKit's UINavigationBar (iOS): the bar of a navigation controller: the top controller's title, a back button and its right bar buttons.
using System;
using CoreGraphics;

namespace UIKit
{
	public enum UIBarStyle : long { Default, Black }

	public partial class UINavigationBar : UIView
	{
		internal const float host_height = 44;
		UINavigationController nav;

		internal UINavigationBar (UINavigationController nav) : base (new CGRect (0, 0, UIScreen.MainScreen.Bounds.Width, host_height))
		{
			this.nav = nav;
			AutoresizingMask = UIViewAutoresizing.FlexibleWidth;
		}

		public virtual UIBarStyle BarStyle { get; set; }
		public virtual UIColor BarTintColor { get; set; }
		public virtual bool Translucent { get; set; } = true;
		public virtual UIStringAttributes TitleTextAttributes { get; set; }

		// the buttons: back (to the controller below) on the left, the top item's right bar buttons on the right
		internal void host_rebuild ()
		{
			foreach (var v in Subviews)
				v.RemoveFromSuperview ();
			var stack = nav.ViewControllers;
			if (stack.Length > 1) {
				var below = stack [stack.Length - 2];
				var back = new UIButton (UIButtonType.System) { Frame = new CGRect (8, 6, 120, 32) };
				back.SetTitle ("< " + (below.Title ?? below.NavigationItem.Title ?? "Back"), UIControlState.Normal);
				back.TouchUpInside += (s, e) => nav.PopViewController (true);
				AddSubview (back);
			}
			if (stack.Length == 0)
				return;
			nfloat x = Bounds.Width - 8;
			foreach (var item in stack [stack.Length - 1].NavigationItem.RightBarButtonItems) {
				var b = new UIButton (UIButtonType.System) { Frame = new CGRect (x - 80, 6, 80, 32), AutoresizingMask = UIViewAutoresizing.FlexibleLeftMargin };
				b.SetTitle (item.Title, UIControlState.Normal);
				b.TouchUpInside += (s, e) => item.host_click ();
				AddSubview (b);
				x -= 88;
			}
		}

		public override string host_describe ()
		{
			var top = nav.TopViewController;
			var title = top == null ? null : top.Title ?? top.NavigationItem.Title;
			return title == null ? "" : "\"" + title + "\"";
		}
	}
}
