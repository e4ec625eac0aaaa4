// Stand-in for UIKit's UISwitch (iOS): an on/off control of the fixed switch size; a tap flips it and raises ValueChanged.
using System;
using CoreGraphics;

namespace UIKit
{
	public partial class UISwitch : UIControl
	{
		static readonly CGSize size = new CGSize (51, 31);

		public UISwitch () : this (CGRect.Empty) { }
		public UISwitch (CGRect frame) : base (new CGRect (frame.Location, size)) { }
		public UISwitch (IntPtr handle) : base (handle) { Frame = new CGRect (0, 0, size.Width, size.Height); }

		public virtual bool On { get; set; }

		public override CGRect Frame {
			get { return base.Frame; }
			set { base.Frame = new CGRect (value.Location, size); }
		}

		internal override void host_tapped (UITouch touch)
		{
			On = !On;
			SendActionForControlEvents (UIControlEvent.ValueChanged);
		}

		public override string host_describe () { return On ? "on" : "off"; }
	}
}
