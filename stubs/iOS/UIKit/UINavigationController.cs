// Stand-in for UIKit's UINavigationController (iOS): a stack of controllers under a navigation bar; push, and back by the bar's back button.
using System;
using System.Collections.Generic;
using CoreGraphics;

namespace UIKit
{
	public partial class UINavigationController : UIViewController
	{
		readonly List<UIViewController> stack = new List<UIViewController> ();

		public UINavigationController (UIViewController rootViewController)
		{
			NavigationBar = new UINavigationBar (this);
			PushViewController (rootViewController, false);
		}

		public UINavigationBar NavigationBar { get; private set; }
		public UIViewController[] ViewControllers { get { return stack.ToArray (); } }
		public UIViewController TopViewController { get { return stack.Count > 0 ? stack [stack.Count - 1] : null; } }

		// a popover shows the size that the controller on top asks for
		public override CGSize PreferredContentSize {
			get {
				var s = base.PreferredContentSize;
				return s.Width > 0 && s.Height > 0 || TopViewController == null ? s : TopViewController.PreferredContentSize;
			}
			set { base.PreferredContentSize = value; }
		}

		public override void LoadView ()
		{
			base.LoadView ();
			View.AddSubview (NavigationBar);
			NavigationBar.Frame = new CGRect (0, 0, View.Bounds.Width, UINavigationBar.host_height);
			host_show (null, TopViewController);
		}

		public virtual void PushViewController (UIViewController viewController, bool animated)
		{
			var old = TopViewController;
			AddChildViewController (viewController);
			stack.Add (viewController);
			viewController.NavigationItem.host_changed = NavigationBar.host_rebuild;
			viewController.DidMoveToParentViewController (this);
			if (IsViewLoaded)
				host_show (old, viewController);
		}

		public virtual UIViewController PopViewController (bool animated)
		{
			if (stack.Count < 2)
				return null;
			var top = TopViewController;
			stack.Remove (top);
			top.WillMoveToParentViewController (null);
			if (IsViewLoaded)
				host_show (top, TopViewController);
			top.RemoveFromParentViewController ();
			return top;
		}

		// the new top controller's view takes the place of the old one's, below the bar
		void host_show (UIViewController old, UIViewController top)
		{
			old?.View.RemoveFromSuperview ();
			if (top != null) {
				var b = View.Bounds;
				top.View.Frame = new CGRect (0, UINavigationBar.host_height, b.Width, b.Height - UINavigationBar.host_height);
				top.View.AutoresizingMask = UIViewAutoresizing.FlexibleDimensions;
				View.InsertSubview (top.View, 0);
			}
			NavigationBar.host_rebuild ();
		}
	}
}
