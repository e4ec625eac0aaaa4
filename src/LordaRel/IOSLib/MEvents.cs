/*
 * Gesture recognizers driven by touch-began, moved and ended calls, each reporting to a callback
 * given at construction. The pan recognizer tracks which touches it has seen and smooths a
 * velocity from successive moves. The tap recognizer fires on release only if the finger stayed
 * near where it went down. The long-tap recognizer starts a 220 ms timer on touch-down and fires
 * unless the touch moves too far or ends first. Every handler returns at once while its recognizer
 * is disabled.
 */
using System;
using System.Collections.Generic;
using UIKit;
using OBLADOR;
using Foundation;
using CoreGraphics;
using System.Timers;

namespace LordaRel.IOSLib {
	public class MEvents {
		public MEvents() {
		}
	}

	public class Tracer {
		public static bool enabled = false;
		public static int n;
		public static object obj;
		public static int tag;
		public static bool chan1, chan2, chan3, chan4;
	}


	public class MPanGesture : MGesture
	{
		public C2D.CCPoint start_point, last_point, cur_point;
		public double prev_timestamp;

		/// <summary>
		/// Weight of the newest sample in the velocity average; the previous velocity keeps the
		/// remaining 0.2.
		/// </summary>
		public float lambda = 0.8f;
		public CGPoint velocity;

		public System.Action<MPanGesture> cb;

		/// <summary>
		/// Holds the touches seen by TouchBegan; moves and ends from any other touch are logged and
		/// ignored.
		/// </summary>
		private Dictionary<MTouch, int> activeTouches = new Dictionary<MTouch, int>();

		public MPanGesture(System.Action<MPanGesture> cb)	{
			this.cb = cb;
		}

		public override void TouchBegan(MTouch touch, double timestamp) {
			if (!Enabled) {
				return;
			}

			if (!activeTouches.ContainsKey(touch)) {
				activeTouches.Add(touch, 1);
			} else {
				Log.imsg("************ TOUCHBEGAN BTN {0} !!BADNESS1", touch.GetHashCode());
			}

			// All three points restart at the touch-down location, so the translation reads zero
			// until the first move.
			cur_point = start_point = last_point = touch.LocationInView;
			prev_timestamp = timestamp;
			State = MGestureState.Began;

			cb(this);
		}

		public override void TouchMoved(MTouch touch, double timestamp) {	
			if (!Enabled) {	return; }

			if (!activeTouches.ContainsKey(touch)) {
				Log.imsg("************ TOUCHMOVE BTN {0} !!BADNESS1", touch.GetHashCode());
				return;
			}

			cur_point = touch.LocationInView;

			C2D.CCPoint dx = cur_point - last_point;

			// Two events with the same timestamp make dt zero; the velocity then stays as it was.
			double dt = timestamp - prev_timestamp;
			// Exponential average of the speed of each move: starting from velocity 0, a 10-unit
			// move over dt 0.1 gives 0.8*100 = 80, and a second identical move gives 0.2*80 +
			// 0.8*100 = 96.
			if (dt > 0) velocity = new CGPoint(
				(float) ((1-lambda) * velocity.X + lambda * dx.X / dt),
				(float) ((1-lambda) * velocity.Y + lambda * dx.Y / dt)
			);

			prev_timestamp = timestamp;
			last_point = cur_point;

			State = MGestureState.Changed;
			cb(this);
		}

		public override void TouchEnded(MTouch touch, double timestamp) {
			if (!Enabled) {	return; }

			if (!activeTouches.ContainsKey(touch)) {
				Log.imsg("************ TOUCHEND BTN BADNESS2");
				return;
			}

			State = MGestureState.Ended;
			cb(this);
		}	

		public C2D.CCPoint TranslationInView() {
			C2D.CCPoint cpt_rel = cur_point - start_point;
			return cpt_rel;
		}

		public CGPoint VelocityInView() {
			return velocity;
		}
	}

	public class MTapGesture : MGesture {
		public C2D.CCPoint start_point, cur_point;
		public double prev_timestamp;

		private System.Action<MTapGesture> cb;

		public MTapGesture(System.Action<MTapGesture> cb) {
			this.cb = cb;
		}

		public override void TouchBegan(MTouch touch, double timestamp) {
			if (!Enabled) {	return; }

			start_point = touch.LocationInView;
			prev_timestamp = timestamp;
			State = MGestureState.Began;
		}

		public override void TouchMoved(MTouch touch, double timestamp) {
			if (!Enabled) {	return; }

			State = MGestureState.Changed;
			cur_point = touch.LocationInView;
			// Closeness test against a threshold of 10; only TouchEnded acts on the result.
			wanted = LordaRel.XP.MathStd.dist2_pt_pt(start_point, cur_point) < 10;
		}

		public override void TouchEnded(MTouch touch, double timestamp) {
			if (!Enabled) {	return; }

			State = MGestureState.Ended;
			cur_point = touch.LocationInView;
			wanted = LordaRel.XP.MathStd.dist2_pt_pt(start_point, cur_point) < 10;
			if (!wanted) {
				return;
			}

			cb(this);
		}
	}

	public class MLongTapGesture : MGesture {
		public C2D.CCPoint start_point, cur_point;
		public double prev_timestamp;
		public bool maybe_valid;
		
		System.Timers.Timer timer = null;

		private System.Action<MLongTapGesture> cb;

		public MLongTapGesture(System.Action<MLongTapGesture> cb) {
			this.cb = cb;
		}

		public override void TouchBegan(MTouch touch, double timestamp) {
			if (!Enabled) {	return; }
			
			start_point = touch.LocationInView;
			prev_timestamp = timestamp;
			State = MGestureState.Began;

			// A timer still running from an earlier touch-down is stopped first.
			no_touch();
			maybe_valid = true;

			timer = new System.Timers.Timer(220);
			// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why long_touch
			// hands the callback to the main thread.
			timer.Elapsed += (o, e) => {
				timer.Stop();
				long_touch();
			};
			timer.Start();
		}

		/// <summary>
		/// Cancels a pending long tap; when no timer is running, this only clears maybe_valid.
		/// </summary>
		void no_touch() {
			maybe_valid = false;
			if (timer != null) {
				timer.Stop();
				timer.Dispose();
				timer = null;
			}
		}

		void long_touch() {
			State = MGestureState.Ended;
			ExtraUI.instance.VC.BeginInvokeOnMainThread(delegate {
				cb(this);
			});
			no_touch();
		}

		public override void TouchMoved(MTouch touch, double timestamp) {
			if (!Enabled) {	return; }
			cur_point = touch.LocationInView;
			// Moving past a dist2_pt_pt of 20 from the touch-down point cancels the long tap
			// before the timer fires.
			if (LordaRel.XP.MathStd.dist2_pt_pt(start_point, cur_point) > 20) {
				no_touch();
			}
		}

		public override void TouchEnded(MTouch touch, double timestamp) {
			if (!Enabled) {	return; }
			State = MGestureState.Ended;
			// Lifting the finger before 220 ms have passed stops the timer, so the callback never
			// runs for a short press.
			no_touch();
		}
	}
}
