// Stand-in for UIKit's UIToolbar (iOS): a bar view with its tint colour (not drawn).
using System;
using CoreGraphics;

namespace UIKit
{
	public partial class UIToolbar : UIView
	{
		public UIToolbar () { }
		public UIToolbar (CGRect frame) : base (frame) { }
		public UIToolbar (IntPtr handle) : base (handle) { }

		public virtual UIColor BarTintColor { get; set; }
	}
}
