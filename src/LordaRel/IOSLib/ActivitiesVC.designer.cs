// WARNING
//
// This file has been generated automatically by Xamarin Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;
using System;
using System.CodeDom.Compiler;
using UIKit;

namespace LordaRel.IOSLib
{
	[Register ("ActivitiesVC")]
	partial class ActivitiesVC
	{
		[Outlet]
		UIKit.UIButton addButton { get; set; }

		[Outlet]
		UIKit.UIButton calipersButton { get; set; }

		[Outlet]
		UIKit.UIButton editButton { get; set; }

		[Outlet]
		UIKit.UIButton exploreButton { get; set; }

		[Outlet]
		UIKit.UIButton mobButton { get; set; }

		[Outlet]
		UIKit.UISegmentedControl modeControl { get; set; }

		[Outlet]
		UIKit.UIButton NavButton { get; set; }

		[Outlet]
		UIKit.UIScrollView oldScrollView { get; set; }

		[Outlet]
		UIKit.UIButton routeButton { get; set; }

		[Outlet]
		UIKit.UIButton WeatherButton { get; set; }

		[Action ("CloseAction:")]
		partial void CloseAction (Foundation.NSObject sender);

		[Action ("menuAction:")]
		partial void menuAction (Foundation.NSObject sender);

		[Action ("navigateAction:")]
		partial void navigateAction (Foundation.NSObject sender);

		[Action ("weatherAction:")]
		partial void weatherAction (Foundation.NSObject sender);

		[Action ("routeAction:")]
		partial void routeAction (Foundation.NSObject sender);

		[Action ("exploreAction:")]
		partial void exploreAction (Foundation.NSObject sender);

		[Action ("mobAction:")]
		partial void mobAction (Foundation.NSObject sender);

		[Action ("modeAction:")]
		partial void modeAction (Foundation.NSObject sender);

		void ReleaseDesignerOutlets ()
		{
			if (addButton != null) {
				addButton.Dispose ();
				addButton = null;
			}

			if (calipersButton != null) {
				calipersButton.Dispose ();
				calipersButton = null;
			}

			if (editButton != null) {
				editButton.Dispose ();
				editButton = null;
			}

			if (exploreButton != null) {
				exploreButton.Dispose ();
				exploreButton = null;
			}

			if (mobButton != null) {
				mobButton.Dispose ();
				mobButton = null;
			}

			if (modeControl != null) {
				modeControl.Dispose ();
				modeControl = null;
			}

			if (NavButton != null) {
				NavButton.Dispose ();
				NavButton = null;
			}

			if (oldScrollView != null) {
				oldScrollView.Dispose ();
				oldScrollView = null;
			}

			if (routeButton != null) {
				routeButton.Dispose ();
				routeButton = null;
			}

			if (WeatherButton != null) {
				WeatherButton.Dispose ();
				WeatherButton = null;
			}
		}
	}
}
