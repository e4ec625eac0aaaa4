// Stand-in for UIKit's UILabel (iOS): text, colour, font and alignment; not drawn, `views` shows the text.
using System;
using CoreGraphics;

namespace UIKit
{
	public enum UITextAlignment : long { Left, Center, Right, Justified, Natural }

	public partial class UILabel : UIView
	{
		public UILabel () { UserInteractionEnabled = false; }
		public UILabel (CGRect frame) : base (frame) { UserInteractionEnabled = false; }
		public UILabel (IntPtr handle) : base (handle) { UserInteractionEnabled = false; }

		public virtual string Text { get; set; }
		public virtual UIColor TextColor { get; set; } = UIColor.Black;
		public virtual UIFont Font { get; set; } = UIFont.SystemFontOfSize (17);
		public virtual UITextAlignment TextAlignment { get; set; }

		public override string host_describe () { return string.IsNullOrEmpty (Text) ? "" : "\"" + Text.Replace ("\n", "\\n") + "\""; }
	}
}
