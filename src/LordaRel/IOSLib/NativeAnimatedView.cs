/*
 * An image view that accepts multiple touches and logs touch begin, end and cancel with a
 * description from SceneViewUI. Every touch phase and hit test is still passed to UIKit.
 */
using System;
using System.Linq;
using UIKit;
using MonoTouch.Dialog;
using Foundation;
using CoreGraphics;
using LordaRel.C2D;
using OBLADOR;

namespace LordaRel.IOSLib
{
	public class NativeAnimatedView : UIImageView
	{
		public POPBasicAnimation size_ani;

		public NativeAnimatedView() : base()
		{
			MultipleTouchEnabled = true;
			UserInteractionEnabled = true;
		}

		public override void TouchesBegan(NSSet touches, UIEvent evt)
		{
			Log.imsg("TouchesBegan INNER - "+SceneViewUI.touch_desc(touches));
			base.TouchesBegan(touches, evt);
		}
		public override void TouchesMoved(NSSet touches, UIEvent evt)
		{
			base.TouchesMoved(touches, evt);
		}
		public override void TouchesEnded(NSSet touches, UIEvent evt)
		{
			Log.imsg("TouchesEnded INNER - "+SceneViewUI.touch_desc(touches));
			base.TouchesEnded(touches, evt);
		}
		
		public override void TouchesCancelled(NSSet touches, UIEvent evt)
		{
			Log.imsg("TouchesCancelled INNER - "+SceneViewUI.touch_desc(touches));
			base.TouchesCancelled(touches, evt);
		}
		
		public override bool PointInside(CGPoint point, UIEvent uievent)
		{
			// A point counts as inside only within the view's own bounds, so touches outside them
			// never reach this view or its subviews.
			bool ok = Bounds.Contains(point);
			return ok;
		}
		
		public override UIView HitTest(CGPoint point, UIEvent uievent)
		{
			UIView ret = base.HitTest(point, uievent);
			return ret;
		}
			
	}
}
