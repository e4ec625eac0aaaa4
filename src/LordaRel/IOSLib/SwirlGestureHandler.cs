/*
 * Holds two gesture recognisers. WorldPanGestureRecogniser fails for a touch starting more than 40
 * points from the left edge, calls its action on every move and ends or cancels with the touch.
 * MySwirlGestureRecogniser fails if several touches begin together. For one finger it records, on
 * each move, the angle in degrees of the current and previous points around a fixed centre, along
 * with the finger's speed.
 */
using System;
using OpenTK;
using OpenTK.Graphics.ES11;
using UIKit;
using Foundation;
using CoreGraphics;
using LordaRel.C2D;
using OBLADOR;

namespace LordaRel.IOSLib
{
	public class WorldPanGestureRecogniser : UIGestureRecognizer
	{
		private Action<WorldPanGestureRecogniser> action;
		
		public CGPoint startLocation;
		public double startTime;

		public WorldPanGestureRecogniser(Action<WorldPanGestureRecogniser> action)
		{
			this.action = action;
		}

		public override void TouchesBegan (NSSet touches, UIEvent evt)
		{
			base.TouchesBegan (touches, evt);
			
			UITouch touch = touches.AnyObject as UITouch;
			
			this.startLocation = LocationInView(this.View);
			
			// This is the same inclusive 40 point left-edge test as the left pane recogniser.
			if (this.startLocation.X > 40)
			{
				this.State = UIGestureRecognizerState.Failed;
			}
			else
			{
				this.startTime = touch.Timestamp;
			}
		}
		
		public override void TouchesMoved (NSSet touches, UIEvent evt)
		{
			base.TouchesMoved (touches, evt);
			
			// The action runs on every move without this class setting a Changed state.
			if (this.action != null)
				this.action(this);
		}
			
		public override void TouchesEnded (NSSet touches, UIEvent evt)
		{
			base.TouchesEnded (touches, evt);
			this.State = UIGestureRecognizerState.Ended;
		}
			
		public override void TouchesCancelled (NSSet touches, UIEvent evt)
		{
			base.TouchesCancelled (touches, evt);
			this.State = UIGestureRecognizerState.Cancelled;
		}

		public override void Reset ()
		{
			base.Reset ();
			
			this.startLocation = CGPoint.Empty;
			this.startTime = 0.0;
		}
	}

	public class MySwirlGestureRecogniser : UIGestureRecognizer
	{
		public double currentAngle;
		public double previousAngle;
		public double lastTime;
		public double velocity;

		public MySwirlGestureRecogniser()
		{
		}

		public override void TouchesBegan (NSSet touches, UIEvent evt)
		{
			base.TouchesBegan (touches, evt);

			// Two or more touches beginning in the same event fail the swirl. A single touch seeds
			// lastTime for the first speed estimate.
			if (touches.Count > 1)
			{
				this.State = UIGestureRecognizerState.Failed;
			}
			else
			{
				UITouch touch = touches.AnyObject as UITouch;
				this.lastTime = touch.Timestamp;
			}
		}

		public override void TouchesMoved (NSSet touches, UIEvent evt)
		{
			base.TouchesMoved (touches, evt);

			UITouch touch = touches.AnyObject as UITouch;

			// Both angles are converted to degrees. For example, a point at (260,160) gives 0 and
			// a point at (160,60) gives 90.
			this.currentAngle = GetTouchAngle(touch.LocationInView(touch.View)).ToDegrees();
			this.previousAngle = GetTouchAngle(touch.PreviousLocationInView(touch.View)).ToDegrees();

			CalcVelocityEstimate(touch);

			Log.imsg("SwirlAngle:{0} -> {1} velocity={2}", this.previousAngle, this.currentAngle, this.velocity);
		}

		public override void TouchesEnded (NSSet touches, UIEvent evt)
		{
			base.TouchesEnded (touches, evt);
			this.State = UIGestureRecognizerState.Ended;
		}

		public override void TouchesCancelled (NSSet touches, UIEvent evt)
		{
			base.TouchesCancelled (touches, evt);
			this.State = UIGestureRecognizerState.Cancelled;
		}

		public override void Reset ()
		{
			base.Reset ();
		}

		/// <summary>
		/// Returns radians in the range minus pi to pi from atan2, except on the horizontal line,
		/// where it returns 0 when dx is above zero and pi otherwise.
		/// </summary>
		private double GetTouchAngle(CGPoint touch)
		{
			// The centre is fixed at (160,160), and y is negated so points above the centre give
			// positive angles. For example, (160,60) gives dx 0 and dy 100, so atan2 returns pi
			// over 2.
			float dx = (float)(touch.X - 160);
			float dy = (float)(-(touch.Y - 160));
			double result;

			if (dy == 0f)
			{
				if (dx > 0f)
				{
					result = 0.0;
				}
				else
				{
					result = Math.PI;
				}
			}
			else
			{
				result = Math.Atan2(dy, dx);
			}
			return result;
		}

		private void CalcVelocityEstimate(UITouch touch)
		{
			double timeNow = touch.Timestamp;

			// The interval runs from the previous stored time, which is the began time on the
			// first move and the last move after that.
			double interval = timeNow - this.lastTime;

			// The time is stored before the distance is computed, so the next move measures from
			// this one.
			this.lastTime = touch.Timestamp;

			CGPoint point0 = touch.LocationInView(touch.View);
			CGPoint point1 = touch.PreviousLocationInView(touch.View);

			nfloat dx = point0.X - point1.X;
			nfloat dy = point0.Y - point1.Y;

			double dist = Math.Sqrt((double)(dx*dx + dy*dy));

			// Speed in points per second. A move of 3 by 4 points is 5 points, and over 0.01
			// seconds that gives 500.
			this.velocity = dist / interval;
		}
	}
}
