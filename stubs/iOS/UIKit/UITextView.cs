// Stand-in for UIKit's UITextView (iOS): scrollable, editable text; a tap gives it the focus and the host's `type` appends to it.
using System;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	public partial class UITextView : UIScrollView
	{
		public UITextView () { }
		public UITextView (CGRect frame) : base (frame) { }
		public UITextView (IntPtr handle) : base (handle) { }

		public virtual string Text { get; set; } = "";
		public virtual UIColor TextColor { get; set; } = UIColor.Black;
		public virtual UITextAlignment TextAlignment { get; set; }

		public override bool CanBecomeFirstResponder { get { return true; } }

		public override void TouchesEnded (NSSet touches, UIEvent evt) { BecomeFirstResponder (); }
		public override void TouchesBegan (NSSet touches, UIEvent evt) { }
		public override void TouchesMoved (NSSet touches, UIEvent evt) { }

		public override void host_type (string text) { Text = (Text ?? "") + text; }

		public override string host_describe () { return "\"" + (Text ?? "").Replace ("\n", "\\n") + "\"" + (IsFirstResponder ? " focused" : ""); }
	}
}
