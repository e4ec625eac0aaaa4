// Stand-in for UIKit's UIWindow (iOS): the top of a view tree, with its root controller; the host sends it the touches.
using System;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	public partial class UIWindow : UIView
	{
		UIViewController root;

		public UIWindow () : this (UIScreen.MainScreen.Bounds) { }
		public UIWindow (CGRect frame) : base (frame)
		{
			Hidden = true;
			UIApplication.SharedApplication.host_add_window (this);
		}

		internal bool host_visible { get { return !Hidden; } }

		public override bool Hidden {
			get { return base.Hidden; }
			set {
				if (value == base.Hidden)
					return;
				// appearing or disappearing with the window, the controllers on it get their calls
				host_appearance (!value, false);
				base.Hidden = value;
				host_appearance (!value, true);
			}
		}

		public virtual UIViewController RootViewController {
			get { return root; }
			set {
				if (root == value)
					return;
				root?.View.RemoveFromSuperview ();
				root = value;
				if (root != null) {
					var v = root.View;
					v.Frame = Bounds;
					v.AutoresizingMask = UIViewAutoresizing.FlexibleDimensions;
					AddSubview (v);
				}
			}
		}

		public virtual void MakeKeyAndVisible ()
		{
			UIApplication.SharedApplication.host_key_window = this;
			Hidden = false;
			SetNeedsLayout ();
		}

		public override UIResponder NextResponder { get { return UIApplication.SharedApplication; } }
	}
}
