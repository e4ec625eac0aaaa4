using System;
using CoreGraphics;
using UIKit;

namespace LordaRel.IOSLib
{
	/// <summary>
	/// One cell of the glass panel's 3x3 grid. It draws nothing itself: the panel paints the cells
	/// that are pressed, so a change of the pressed state asks the panel to redraw.
	/// </summary>
	public class GlassPanelButton : UIControl
	{
		public int btn_id;
		public bool pressed;

		public event Action<GlassPanelButton> Tapped;

		public GlassPanelButton (CGRect frame, int btn_id) : base (frame)
		{
			this.btn_id = btn_id;
			BackgroundColor = UIColor.Clear;
			TouchUpInside += (sender, e) => {
				if (Tapped != null)
					Tapped (this);
			};
		}

		public override bool Highlighted {
			get { return base.Highlighted; }
			set {
				base.Highlighted = value;
				pressed = value;
				if (Superview != null)
					Superview.SetNeedsDisplay ();
			}
		}
	}
}
