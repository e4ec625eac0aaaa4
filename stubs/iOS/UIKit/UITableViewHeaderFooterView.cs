// Stand-in for UIKit's UITableViewHeaderFooterView (iOS): a section header of a table, with its title label.
using System;
using CoreGraphics;

namespace UIKit
{
	public partial class UITableViewHeaderFooterView : UIView
	{
		public UITableViewHeaderFooterView ()
		{
			TextLabel = new UILabel { Font = UIFont.BoldSystemFontOfSize (14), AutoresizingMask = UIViewAutoresizing.FlexibleDimensions };
			AddSubview (TextLabel);
		}

		public UILabel TextLabel { get; private set; }

		public override void LayoutSubviews () { TextLabel.Frame = new CGRect (15, 0, Bounds.Width - 30, Bounds.Height); }
	}
}
