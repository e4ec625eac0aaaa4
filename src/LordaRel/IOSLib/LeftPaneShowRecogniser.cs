/*
 * Recognises a touch that starts within 40 points of the view's left edge and fails any other.
 * Each move, end or cancel shifts the current sample into the last one, reads the new touch
 * location and timestamp, and then calls the action. That lets the action read positions and
 * velocity from the recogniser. Reset clears every sample, Tag and accepted before the next
 * gesture.
 */
using System;
using UIKit;
using MonoTouch.Dialog;
using LordaRel.C2D;
using Foundation;
using CoreGraphics;
using OBLADOR;

namespace LordaRel.IOSLib
{
	public class LeftPaneShowRecogniser : UIGestureRecognizer
	{
		private Action<LeftPaneShowRecogniser> action;
		
		public CGPoint startLocation;
		public CGPoint lastLocation;
		public CGPoint curLocation;
		
		public double startTime;
		public double lastTime;
		public double curTime;
		
		public bool accepted;

		public int Tag;

		public LeftPaneShowRecogniser(Action<LeftPaneShowRecogniser> action)
		{
			this.action = action;
		}
		
		public float velocity { get { return calc_velocity(); } }
		
		public override void TouchesBegan (NSSet touches, UIEvent evt)
		{
			base.TouchesBegan (touches, evt);
			
			UITouch touch = touches.AnyObject as UITouch;
			
			// This reads the recogniser's own location in its view, while later samples read one
			// touch from the set.
			this.startLocation = LocationInView(this.View);
			Log.imsg("LPANE START {0}", startLocation.X);
			
			// The bound is inclusive: a start X of exactly 40 still begins. A start X of 41 fails.
			if (this.startLocation.X > 40)
			{
				this.State = UIGestureRecognizerState.Failed;
			}
			else
			{
				this.State = UIGestureRecognizerState.Began;
				
				this.startTime = touch.Timestamp;
				
				// Seeding the current sample with the start means the first sendUpdate moves the
				// start point into lastLocation.
				this.curLocation = this.startLocation;
				this.curTime = this.startTime;
			}
		}
		
		public override void TouchesMoved (NSSet touches, UIEvent evt)
		{
			base.TouchesMoved (touches, evt);
			
			this.State = UIGestureRecognizerState.Changed;
			sendUpdate(touches);
		}
		
		public override void TouchesEnded (NSSet touches, UIEvent evt)
		{
			base.TouchesEnded (touches, evt);
			
			this.State = UIGestureRecognizerState.Ended;
			sendUpdate(touches);
		}
		
		public override void TouchesCancelled (NSSet touches, UIEvent evt)
		{
			base.TouchesCancelled (touches, evt);
			
			this.State = UIGestureRecognizerState.Cancelled;
			sendUpdate(touches);
		}
		
		public void sendUpdate(NSSet touches)
		{
			// With no action, the samples stay untouched, so velocity keeps using the older pair.
			if (this.action == null) return;
			UITouch touch = touches.AnyObject as UITouch;

			this.lastTime = this.curTime;
			this.lastLocation = this.curLocation;

			this.curTime = touch.Timestamp;
			this.curLocation = touch.LocationInView(this.View);

			this.action(this);
		}
		
		public override void Reset ()
		{
			base.Reset ();
			
			this.startLocation = this.lastLocation = this.curLocation = CGPoint.Empty;
			this.startTime = this.lastTime = this.curTime = 0.0;
			this.Tag = 0;
			this.accepted = false;
			Log.imsg("LEFTPANE RESET");
		}
		
		public float calc_velocity()
		{
			// Horizontal speed in points per second between the last two samples. Current X 100
			// and last X 80, taken 0.02 seconds apart, gives 1000. A negative value means a
			// leftward move.
			float vX = (float)((double)(this.curLocation.X - this.lastLocation.X) / (this.curTime - this.lastTime));
			return vX;
		}
	}
}
