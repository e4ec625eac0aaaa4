/*
 * Draws a touch target that turns half-transparent red and animates larger while a single finger
 * is down on it. Any end or cancel clears the colour and snaps it back to the small size. The
 * static instance field holds the most recently constructed view.
 */
using System;
using UIKit;
using Foundation;
using CoreGraphics;
using LordaRel.C2D;
using OBLADOR;

namespace LordaRel.IOSLib
{
	public class GestureStarterView : UIView
	{
		public static GestureStarterView instance;
		public bool catching;

		public GestureStarterView()
		{
			AutoresizingMask = UIViewAutoresizing.FlexibleTopMargin;
			Layer.CornerRadius = 44f;
			instance = this;
		}
		
		public override void TouchesBegan(NSSet touches, UIEvent evt)
		{
			// Only a touch set of exactly one starts catching. Two fingers landing together pass
			// false, so the view stays small and clear.
			set_catching(touches.Count == 1);
			base.TouchesBegan(touches, evt);
		}
		public override void TouchesMoved(NSSet touches, UIEvent evt)
		{
			base.TouchesMoved(touches, evt);
		}
		public override void TouchesEnded(NSSet touches, UIEvent evt)
		{
			set_catching(false);
			base.TouchesEnded(touches, evt);
		}
		public override void TouchesCancelled(NSSet touches, UIEvent evt)
		{
			set_catching(false);
			base.TouchesCancelled(touches, evt);
		}

		private void set_catching(bool want)
		{
			if (want)
			{
				this.catching = true;
				BackgroundColor = UIColor.FromRGBA(1f, 0f, 0f, 0.5f);
				UIView.Animate(
					0.2, 
					() => { position_inview(this.Superview, true);  },
					() => {}
				);
			}
			else
			{
				this.catching = false;
				BackgroundColor = UIColor.Clear;
				position_inview(this.Superview, false);
			}
		}

		static Action wx;
		public void position_inview(UIView vw, bool big)
		{
			if (vw == null) vw = this.Superview;

			if (big)
			{
				// Big is 128 by 128 with its top at height minus 84, so it still reaches 44 points
				// below the superview. Small is 88 by 88 at height minus 44. Both start at x minus
				// 44, partly past the left edge.
				Frame = new CGRect(0f-44f, vw.Frame.Height-44f-40f, 128f, 128f);
			}
			else
			{
				Frame = new CGRect(0f-44f, vw.Frame.Height-44f, 88f, 88f);
			}
		}
	}
}
