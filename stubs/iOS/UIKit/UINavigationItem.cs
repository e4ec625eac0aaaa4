// Stand-in for UIKit's UINavigationItem (iOS): a controller's title and bar button items in a navigation bar.
using System;
using Foundation;

namespace UIKit
{
	public partial class UINavigationItem : NSObject
	{
		UIBarButtonItem[] right = new UIBarButtonItem [0];

		public UINavigationItem (string title) { Title = title; }

		public virtual string Title { get; set; }

		public virtual UIBarButtonItem[] RightBarButtonItems {
			get { return right; }
			set {
				right = value ?? new UIBarButtonItem [0];
				host_changed?.Invoke ();
			}
		}

		internal Action host_changed;	// the bar that shows the item lays out its buttons again
	}
}
