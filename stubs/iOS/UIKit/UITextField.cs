// Stand-in for UIKit's UITextField (iOS): one line of editable text; a tap gives it the focus and the host's `type` appends to it.
using System;
using CoreGraphics;

namespace UIKit
{
	public enum UITextBorderStyle : long { None, Line, Bezel, RoundedRect }

	public partial class UITextField : UIControl
	{
		public UITextField () { }
		public UITextField (CGRect frame) : base (frame) { }
		public UITextField (IntPtr handle) : base (handle) { }

		public virtual string Text { get; set; } = "";
		public virtual UIColor TextColor { get; set; } = UIColor.Black;
		public virtual UITextAlignment TextAlignment { get; set; }
		public virtual UITextBorderStyle BorderStyle { get; set; }

		public override bool CanBecomeFirstResponder { get { return Enabled; } }

		internal override void host_tapped (UITouch touch) { BecomeFirstResponder (); }

		public override void host_type (string text) { Text = (Text ?? "") + text; }

		public override string host_describe () { return "\"" + Text + "\"" + (IsFirstResponder ? " focused" : ""); }
	}
}
