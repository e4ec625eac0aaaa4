// Stand-in for UIKit's UIViewController (iOS): the view life cycle, presentation, child controllers and orientation.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	[Flags]
	public enum UIInterfaceOrientationMask : ulong
	{
		Portrait = 2, LandscapeLeft = 16, LandscapeRight = 8, PortraitUpsideDown = 4,
		Landscape = LandscapeLeft | LandscapeRight, All = Portrait | Landscape | PortraitUpsideDown,
		AllButUpsideDown = Portrait | Landscape,
	}

	public enum UIInterfaceOrientation : long { Unknown, Portrait, PortraitUpsideDown, LandscapeRight, LandscapeLeft }

	public partial class UIViewController : UIResponder
	{
		UIView view;
		readonly List<UIViewController> children = new List<UIViewController> ();

		public UIViewController () { }
		public UIViewController (string nibName, NSBundle bundle)
		{
			NibName = nibName;
			NibBundle = bundle;
		}

		public string NibName { get; private set; }
		public NSBundle NibBundle { get; private set; }
		public virtual string Title { get; set; }
		public virtual CGSize PreferredContentSize { get; set; }

		// the view: loaded on first use (a nib of the controller's name when the bundle has one), then ViewDidLoad
		public virtual UIView View {
			get {
				if (view == null) {
					LoadView ();
					if (view == null)
						View = new UIView (UIScreen.MainScreen.Bounds);
					ViewDidLoad ();
				}
				return view;
			}
			set {
				if (view != null && view.host_controller == this)
					view.host_controller = null;
				view = value;
				if (view != null)
					view.host_controller = this;
			}
		}

		public bool IsViewLoaded { get { return view != null; } }

		partial void host_load_nib (ref bool loaded);

		public virtual void LoadView ()
		{
			bool loaded = false;
			host_load_nib (ref loaded);
			if (!loaded)
				View = new UIView (UIScreen.MainScreen.Bounds);
		}

		public override UIResponder NextResponder { get { return (UIResponder)view?.Superview ?? ParentViewController; } }

		public virtual void ViewDidLoad () { }
		public virtual void ViewWillAppear (bool animated) { }
		public virtual void ViewWillDisappear (bool animated) { }
		public virtual void ViewDidDisappear (bool animated) { }
		public virtual void ViewWillLayoutSubviews () { }
		public virtual void ViewDidLayoutSubviews () { }
		public virtual void ViewDidUnload () { }
		public virtual void DidReceiveMemoryWarning () { }

		// orientation: the screen is a landscape iPad that does not turn
		public virtual UIInterfaceOrientation InterfaceOrientation { get { return UIInterfaceOrientation.LandscapeRight; } }
		public virtual UIInterfaceOrientationMask GetSupportedInterfaceOrientations () { return UIInterfaceOrientationMask.All; }
		public virtual bool ShouldAutorotate () { return true; }
		public virtual bool ShouldAutorotateToInterfaceOrientation (UIInterfaceOrientation toInterfaceOrientation) { return true; }
		public virtual void DidRotate (UIInterfaceOrientation fromInterfaceOrientation) { }

		// child controllers
		public UIViewController ParentViewController { get; private set; }

		public virtual void AddChildViewController (UIViewController child)
		{
			if (child.ParentViewController == this)
				return;
			child.RemoveFromParentViewController ();
			child.WillMoveToParentViewController (this);
			children.Add (child);
			child.ParentViewController = this;
		}

		public virtual void RemoveFromParentViewController ()
		{
			if (ParentViewController == null)
				return;
			ParentViewController.children.Remove (this);
			ParentViewController = null;
			DidMoveToParentViewController (null);
		}

		public virtual void WillMoveToParentViewController (UIViewController parent) { }
		public virtual void DidMoveToParentViewController (UIViewController parent) { }

		public virtual UINavigationController NavigationController {
			get {
				for (var c = ParentViewController; c != null; c = c.ParentViewController)
					if (c is UINavigationController n)
						return n;
				return null;
			}
		}

		UINavigationItem navigation_item;
		public virtual UINavigationItem NavigationItem { get { return navigation_item ?? (navigation_item = new UINavigationItem (Title)); } }

		// presentation: the presented controller's view covers the window until dismissed
		UIViewController presented, presenting;

		public virtual void PresentViewController (UIViewController controller, bool animated, Action completion)
		{
			var window = View.Window ?? UIApplication.SharedApplication.KeyWindow;
			var top = this;
			while (top.presented != null)
				top = top.presented;
			top.presented = controller;
			controller.presenting = top;
			var v = controller.View;
			v.Frame = window != null ? window.Bounds : UIScreen.MainScreen.Bounds;
			v.AutoresizingMask = UIViewAutoresizing.FlexibleDimensions;
			window?.AddSubview (v);
			host_after (animated, completion);
		}

		public virtual void DismissViewController (bool animated, Action completion)
		{
			// called on the presented controller or on its presenter, it dismisses the presented one
			var shown = presented ?? this;
			var presenter = shown.presenting;
			if (presenter == null) {
				host_after (animated, completion);
				return;
			}
			if (shown.presented != null)
				shown.DismissViewController (false, null);
			presenter.presented = null;
			shown.presenting = null;
			shown.View.RemoveFromSuperview ();
			host_after (animated, completion);
		}

		// a transition's completion: after the animation, or on the next turn of the loop
		static void host_after (bool animated, Action completion)
		{
			if (completion != null)
				NSTimer.CreateScheduledTimer (animated ? 0.3 : 0, t => completion ());
		}

		public override string Description { get { return GetType ().Name; } }
	}
}
