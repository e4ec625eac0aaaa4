/*
 * Attaches UIKit gesture recognizers to one view and forwards what they report to a TouchMove, a
 * SceneVC and an MGestureRecognizer. Each handler turns view points into pixels by multiplying by
 * SceneController.ScreenScale before it calls the matching TouchMove method. The pan handlers
 * share curLocation and lastLocation, so a Began event must come before Changed and Ended for
 * moves to start from the right point. A two-finger pan that is close together and mostly
 * horizontal goes to gm as a stroke instead of moving the scene, and the static three_finger flag
 * keeps the single-pan handler quiet while three fingers are down.
 */
using System;

using Foundation;
using ObjCRuntime;
using OpenTK;
using FenneRo.Extensions;
using CoreGraphics;
using UIKit;
using CoreAnimation;
using OBLADOR;

namespace LordaRel.IOSLib {
	public class TouchGestures {
		/// <summary>
		/// Every constructor call sets this, so it refers to the most recently built instance.
		/// </summary>
		public static TouchGestures instance;
		private UIView View;
		
		private TouchMove touch_move;
		private SceneVC vc;
		
		private UITapGestureRecognizer g1; //tap
		private UILongPressGestureRecognizer g2; //longtap 
		private UITapGestureRecognizer g3; //doubletap
		private UIPanGestureRecognizer g4; //pan3
		private UIPanGestureRecognizer g5; //pan
		private MPanGesture g5b; //pan
		private UIPinchGestureRecognizer g6; //pinch
		private UIScreenEdgePanGestureRecognizer g7;
		private MySwirlGestureRecogniser gs;
		private LeftPaneShowRecogniser gl;
		
		public MGestureRecognizer gm;
		
		private bool raw_touch = false;
		
		/// <summary>
		/// The fields are stored before setup_gestures runs because that method reads View and vc;
		/// a null view leaves no recognizers attached.
		/// </summary>
		public TouchGestures (UIView view, TouchMove touch_move, SceneVC vc)
		{
			instance = this;

			this.View = view;
			this.touch_move = touch_move;
			this.vc = vc;
			setup_gestures();
		}
		
		public void setup_gestures() {
			if (View == null) return;
			
			// One delegate serves tap, double tap, pan and pinch; the long press, three-finger pan
			// and edge pan get none and keep UIKit's default touch and simultaneity rules.
			var gd = new GestureDelegate (vc.View as SceneViewUI);
			
			//tap
	
			g1 = new UITapGestureRecognizer ((g) => {
				Log.imsg ("Tap ("+g.NumberOfTouches+")");
				touch_tap (g);
			});
			// With these three turned off, touches still reach the view as usual while the tap is
			// being recognised.
			g1.DelaysTouchesEnded = g1.DelaysTouchesBegan = g1.CancelsTouchesInView = false;
			g1.Delegate = gd;
			View.AddGestureRecognizer (g1);

			//doubletap
			
			g3 = new UITapGestureRecognizer ((g) => {
				Log.imsg ("Doubletap ("+g.NumberOfTouches+")");
				touch_doubletap (g);
			});
			g3.DelaysTouchesEnded = g3.DelaysTouchesBegan = g3.CancelsTouchesInView = false;
			// The single tap g1 is not made to wait for this recognizer to fail, so the first tap
			// of a double tap also reaches touch_tap.
			g3.NumberOfTapsRequired = 2;
			g3.Delegate = gd;
			View.AddGestureRecognizer (g3);


			//pan1
	
			
			g5 = new UIPanGestureRecognizer ((g) => {
				touch_pan (g);
				show_gestures();
			});
			g5.DelaysTouchesEnded = g5.DelaysTouchesBegan = g5.CancelsTouchesInView = false;
			g5.Delegate = gd;
			View.AddGestureRecognizer (g5);
			
			//longtap
			
			g2 = new UILongPressGestureRecognizer ((g) => {
				Log.imsg ("Press ("+g.NumberOfTouches+") "+g.State.ToString());
				touch_long (g);
			});
			g2.DelaysTouchesEnded = g2.DelaysTouchesBegan = g2.CancelsTouchesInView = false;
			View.AddGestureRecognizer (g2);

			// pan3
			
			g4 = new UIPanGestureRecognizer ((g) => {
				touch_pan3 (g);
			});
			g4.DelaysTouchesEnded = g4.DelaysTouchesBegan = g4.CancelsTouchesInView = false;
			// g5 has no minimum, so it also sees three-finger pans; touch_pan uses the
			// three_finger flag to stay out of their way.
			g4.MinimumNumberOfTouches = 3;
			View.AddGestureRecognizer (g4);
			
			//pinch
			
			g6 = new UIPinchGestureRecognizer ((g) => {
				touch_pinch (g);
			});
			g6.DelaysTouchesEnded = g6.DelaysTouchesBegan = g6.CancelsTouchesInView = false;
			g6.Delegate = gd;
			View.AddGestureRecognizer (g6);
		
			//dev menu
			
			if (ObjCRuntime.Class.GetHandle("UIScreenEdgePanGestureRecognizer") != IntPtr.Zero) {
				g7 = new UIScreenEdgePanGestureRecognizer();
	    		g7.Edges = UIRectEdge.Bottom;

	    		g7.AddTarget(() => {
					if(g7.State != UIGestureRecognizerState.Began)
	            	    return;
					Facilities.DevMenu(SceneVC.instance);
				});

				View.AddGestureRecognizer(g7);
			}
			
			// The first callback reads g.result.Name whenever xresult is null, while the second
			// also allows a null result and then passes a null name to touch_mgesture.
			gm = new MGestureRecognizer (
				(g) => {
				var name = g.xresult ?? g.result.Name;
				Log.imsg ("PRE:{0}", name);
				vc.extraUI.touch_pregesture(name, g);
			},
				(g) => {
				var name = g.xresult ?? ((g.result != null) ? g.result.Name : null);
				Log.imsg ("FOUND:{0}", name);
				vc.touch_mgesture(name);
			});
			gm.init ();
		}
		

		
		void show_gestures() {
		}


		
		public void TouchesBegan(NSSet touches, UIEvent evt)
		{
			var touch = touches.AnyObject as UITouch;
			var location = touch.LocationInView(View);
			Log.imsg ("TouchesBegan  ("+touches.Count+")" + "x=" + location.X + " y=" + location.Y);
			TouchMove.RawTouchHack();
			
			// raw_touch is never set to true in this class, so these Touches handlers stop after
			// logging.
			if (!raw_touch) return;
		}

		public void TouchesMoved(NSSet touches, UIEvent evt)
		{
			var touch = touches.AnyObject as UITouch;
			var previousLocation = touch.PreviousLocationInView(View);
			var location = touch.LocationInView(View);
			if (!raw_touch) return;
		}

		public void TouchesEnded(NSSet touches, UIEvent evt)
		{
			var touch = touches.AnyObject as UITouch;
			var location = touch.LocationInView(View);
			Log.imsg ("TouchesEnded ("+touches.Count+") "+"x=" + location.X + " y=" + location.Y);
			if (!raw_touch) return;

			var previousLocation = touch.PreviousLocationInView(View);
			
			Vector2 d = Vector2.Subtract(new Vector2((float)location.X,(float)location.Y), new Vector2((float)previousLocation.X, (float)previousLocation.Y));
			d *= 200f;
		}
		public void TouchesCancelled(NSSet touches, UIEvent evt)
		{
			var touch = touches.AnyObject as UITouch;
			var location = touch.LocationInView(View);
			Log.imsg ("TouchesCancelled ("+touches.Count+") "+"x=" + location.X + " y=" + location.Y);
			if (!raw_touch) return;
		}
		

		Vector2 lastLocation;
		Vector2 curLocation;
		float lastScale;
		private bool skip_gesture;
		
		
		public void touch_tap(UITapGestureRecognizer g) {
			CGPoint location = new CGPoint();
			location = g.LocationInView(g.View);
			// Points become pixels here: with ScreenScale 2, a tap at (100,50) reports (200,100).
			curLocation = new Vector2((float)location.X, (float)location.Y) * SceneController.ScreenScale;
			Log.imsg ("TAP ({0},{1}) ({2},{3})", location.X, location.Y, curLocation.X, curLocation.Y);
			
			touch_move.OnTap(curLocation);
		}
		
		
		public void touch_long(UILongPressGestureRecognizer g) {
			if (g.State != UIGestureRecognizerState.Began) return;
			CGPoint location = new CGPoint();
			// Only the first touch is read, and it is measured in glView rather than in the
			// recognizer's view; with no touches, curLocation keeps the value from the previous
			// gesture.
			for (int i=0; i < g.NumberOfTouches; i++) {
				location = g.LocationOfTouch(i,SceneVC.instance.glView);
				curLocation = new Vector2((float)location.X, (float)location.Y) * SceneController.ScreenScale;
				break;
			}
			Log.imsg ("LONG ({0},{1})", curLocation.X, curLocation.Y);
			
			touch_move.OnLongTap(curLocation);
		}
		
		
		public void touch_doubletap(UITapGestureRecognizer g) {
			CGPoint location1 = g.LocationInView(g.View);
			
			CGPoint location = new CGPoint();
			for (int i=0; i < g.NumberOfTouches; i++) {
				location = g.LocationOfTouch(i,SceneVC.instance.glView);
				curLocation = new Vector2((float)location.X, (float)location.Y) * SceneController.ScreenScale;
				break;
			}
			Log.imsg ("DBLTAP ({0},{1}) ({2},{3})", location.X, location.Y, curLocation.X, curLocation.Y);
			
			touch_move.OnDoubleTap(curLocation);
		}
		
		/// <summary>
		/// All instances share this flag. A pan that sees three touches sets it, and touch_pan
		/// clears it on Ended or Cancelled.
		/// </summary>
		public static bool three_finger = false;
		
		public void touch_pan3(UIPanGestureRecognizer g) {
			CGPoint location = new CGPoint();
			CGPoint translation = g.TranslationInView(g.View);
			// In free rotation mode the absolute finger position replaces the translation, so
			// curLocation holds a position rather than a displacement from the start.
			if (SceneController.free_rotation) translation = g.LocationInView(g.View);
			curLocation = new Vector2((float)translation.X*SceneController.ScreenScale, (float)translation.Y*SceneController.ScreenScale);
			location = g.LocationInView(g.View);
			Vector2 tap_location = new Vector2((float)location.X*SceneController.ScreenScale,(float)location.Y*SceneController.ScreenScale);
			UIGestureRecognizerState state = g.State;
			switch (state) {
				case UIGestureRecognizerState.Began:
					touch_move.ThreeFingerStart(curLocation);
					lastLocation = curLocation;
					break;
				case UIGestureRecognizerState.Changed:
					touch_move.ThreeFingerMove(lastLocation, curLocation, tap_location);
					lastLocation = curLocation;
					break;
				case UIGestureRecognizerState.Ended:
					touch_move.ThreeFingerEnd(curLocation);
					break;
				case UIGestureRecognizerState.Cancelled:
				case UIGestureRecognizerState.Failed:
					break;
			}
		}
		
		/// <summary>
		/// Here tap_location is also built from the translation, so it equals curLocation instead
		/// of holding the finger position.
		/// </summary>
		public void touch_pan2(MPanGesture g) {
			LordaRel.C2D.CCPoint loc = g.TranslationInView();
			curLocation = new Vector2((float)loc.X*SceneController.ScreenScale, (float)loc.Y*SceneController.ScreenScale);
			var tap_location = new Vector2((float)loc.X*SceneController.ScreenScale, (float)loc.Y*SceneController.ScreenScale);
			if (g.State == MGestureState.Began) {
				touch_move.OnFingerDown(curLocation, tap_location, g.NumberOfTouches);
				lastLocation = curLocation;
			}

			if (g.State == MGestureState.Changed) {
				touch_move.OnFingerMove(lastLocation, curLocation, tap_location);
				lastLocation = curLocation;
			}
			
			if (g.State == MGestureState.Ended) {
				CGPoint velocity = g.VelocityInView();
				// Velocity is scaled by ScreenScale like the positions, so OnFingerUp gets it in
				// the same pixel units.
				var vel = new OpenTK.Vector2d((double)velocity.X, (double)velocity.Y)*(double)SceneController.ScreenScale;
				touch_move.OnFingerUp(lastLocation, vel, tap_location);
			}	
		}
		
		public void touch_pan(UIPanGestureRecognizer g) {
			UIView v = g.View;
			CGPoint location = new CGPoint();
			CGPoint translation = g.TranslationInView(v);
			if (SceneController.free_rotation) translation = g.LocationInView(g.View);
			curLocation = new Vector2((float)translation.X*SceneController.ScreenScale, (float)translation.Y*SceneController.ScreenScale);
			location = g.LocationInView(g.View);
			Vector2 tap_location = new Vector2((float)location.X*SceneController.ScreenScale,(float)location.Y*SceneController.ScreenScale);

			// Three touches at any point during the pan switch off its move and end handling until
			// the gesture ends or is cancelled.
			if (g.NumberOfTouches == 3) {
				three_finger = true;
			}

			UIGestureRecognizerState state = g.State;
			switch (state) {
				case UIGestureRecognizerState.Began:
					skip_gesture = false;
					// A true result means gm took the stroke, so OnFingerDown is skipped and later
					// Changed events offer their points to gm first.
					if (gm_stroke_begin(g)) {
						break;
					}
					touch_move.OnFingerDown(curLocation, tap_location, (int)g.NumberOfTouches);
					lastLocation = curLocation;
					break;
				case UIGestureRecognizerState.Changed:
					if (three_finger) break;
					if (skip_gesture) break;
					// When gm_add_point returns true, the scene move is skipped.
					if (gm_add_point(curLocation)) {
						break;
					}
					touch_move.OnFingerMove(lastLocation, curLocation, tap_location);
					lastLocation = curLocation;
					break;
				case UIGestureRecognizerState.Ended:
					if (three_finger) {
						three_finger = false;
						break;
					}
					if (skip_gesture) break;
					// When gm ends the stroke and returns true, no fling velocity is sent.
					if (gm_stroke_end()) {
						break;
					}
					CGPoint velocity = g.VelocityInView(v);
					Vector2d vel = new Vector2d((double)velocity.X, (double)velocity.Y)*(double)SceneController.ScreenScale;
					touch_move.OnFingerUp(lastLocation, vel, tap_location);
					break;
				case UIGestureRecognizerState.Cancelled:
					if (three_finger) three_finger = false;
					break;
			}
		}

		public void touch_pinch(UIPinchGestureRecognizer g) {
			if (SceneController.log_gestures) {
				Log.imsg ("Pinch ("+g.NumberOfTouches+") scale="+g.Scale.ToString()+" velocity="+g.Velocity.ToString());
			}
			
			UIGestureRecognizerState state = g.State;
			switch (state) {
				case UIGestureRecognizerState.Began:
					break;
				case UIGestureRecognizerState.Changed:
					// g.Scale is cumulative since the pinch began, so dividing by the previous
					// value gives the step: going from 1.2 to 1.5 sends 1.25. lastScale is updated
					// after the switch on every call, including Began, so the first Changed
					// divides by the scale at Began.
					touch_move.OnScale((float)(g.Scale/lastScale));
					break;
				case UIGestureRecognizerState.Ended:
					touch_move.OnScaleComplete();
					break;
				case UIGestureRecognizerState.Cancelled:
				case UIGestureRecognizerState.Failed:
					break;
			}
			lastScale = (float)g.Scale;
		}
		
		public void touch_rotate(UIRotationGestureRecognizer g) {
			if (SceneController.log_gestures) {
				Log.imsg ("Rotate ("+g.NumberOfTouches+") rotation="+g.Rotation.ToString()+" velocity="+g.Velocity.ToString());
			}
		}
		
		/// <summary>
		/// Claims the pan for gm only when exactly two fingers are down, their offset is at least
		/// twice as wide as it is tall, and the distance between them is no more than 120 points.
		/// For example, dx 60 and dy 20 give a ratio of 3 and a distance of about 63, so gm is
		/// activated. A dy of zero makes the ratio infinite, which counts as horizontal. gm is
		/// deactivated first, so every new pan starts with it off.
		/// </summary>
		private bool gm_stroke_begin(UIPanGestureRecognizer g) {
			if (gm == null) return false;
			gm.set_active(false);
			if (g.NumberOfTouches != 2) return false;
			CGPoint loc1 = g.LocationOfTouch(0,SceneVC.instance.glView);
			CGPoint loc2 = g.LocationOfTouch(1,SceneVC.instance.glView);
			nfloat dx = loc2.X - loc1.X;
			nfloat dy = loc2.Y - loc1.Y;

			//check horizontal
			if (Math.Abs(dx/dy) < 2) {
				return false;
			}
			
			double dist = Math.Sqrt(dx*dx+dy*dy);
			if (dist > 120) return false;
			
			gm.set_active (true);
			return true;
		}

		private bool gm_add_point(Vector2 curLocation) {
			if (gm == null) return false;
			return gm.add_point(curLocation);
		}

		private bool gm_stroke_end() {
			if (gm == null) return false;
			return gm.end_stroke();
		}
		
		private void FillTouchCollection(NSSet touches)
        {
            if(touches.Count == 0)
                return;
			
            foreach(UITouch touch in touches.ToArray<UITouch>())
            {
                CGPoint loc = touch.LocationInView(touch.View);
				Vector2 touchPos = GetOffsetPosition(new Vector2((float)loc.X, (float)loc.Y), true);
				
				int touchId = touch.Handle.ToInt32();
                switch(touch.Phase)
                {
                    case UITouchPhase.Began:
						break;
                    case UITouchPhase.Ended:
						break;
                    case UITouchPhase.Moved:
					case UITouchPhase.Cancelled:
                        break;
                    case UITouchPhase.Stationary:
						break;
                }
            }
        }
		
		/// <summary>
		/// Scales by the layer's ContentsScale, not by ScreenScale: with ContentsScale 3, (10,20)
		/// becomes (30,60).
		/// </summary>
		public Vector2 GetOffsetPosition(Vector2 position, bool useScale) {
			return (useScale) ? position * (float)View.Layer.ContentsScale : position;
		}
		
		/// <summary>
		/// Returns true only for points within 40 points of the left edge and 40 points of the
		/// bottom; with a frame height of 568, that means X up to 40 and Y from 528.
		/// </summary>
		private bool gesture_start(CGPoint loc, UIView vw) {
			if (loc.X > 40) return false;
			if (loc.Y < vw.Frame.Height-40) return false;
			return true;
		}
		
		/// <summary>
		/// Tag keeps the finger count seen on the first call, since 0 marks it as unset. In the
		/// Changed state the panel follows the finger; in every other state it snaps using the
		/// velocity.
		/// </summary>
		private void touch_showleft (LeftPaneShowRecogniser g) {
			Log.imsg ("ShowLeft GESTURE!!!!!!");
			
			if (g.Tag == 0) {
				g.Tag = (int)g.NumberOfTouches;
			}
			
			if (g.State == UIGestureRecognizerState.Changed) {
				SceneVC.instance.extraUI.LeftPanelShow(g.curLocation);
			} else {
				SceneVC.instance.extraUI.LeftPanelSnap(g.velocity);
			}
		}
		
		class GestureDelegate : UIGestureRecognizerDelegate {
			SceneViewUI outer;
			
			public GestureDelegate (SceneViewUI outer) {
				this.outer = outer;
			}
		
			/// <summary>
			/// Touches that land on the recognizer's own view are accepted, and so are touches on
			/// subviews when they fall within 44 points of the view's right edge.
			/// </summary>
			public override bool ShouldReceiveTouch (UIGestureRecognizer g, UITouch aTouch)
			{
				if (aTouch.View == g.View) {
					return true;
				} else if (aTouch.LocationInView(g.View).X > g.View.Frame.Width-44) {
					return true;
				}
				return false;
			}
		
			/// <summary>
			/// Simultaneous recognition is allowed by default but refused for recognizers on
			/// different views, or when either one is a left-pane or long-press recognizer.
			/// </summary>
			public override bool ShouldRecognizeSimultaneously (UIGestureRecognizer gestureRecognizer, UIGestureRecognizer otherGestureRecognizer)
			{
				bool retVal = true;
				
				if (gestureRecognizer.View != otherGestureRecognizer.View) {
					retVal = false; //not my gestures
				} else if (gestureRecognizer as LeftPaneShowRecogniser != null || otherGestureRecognizer as LeftPaneShowRecogniser != null) {
					retVal = false; //not left pane
				} else if (gestureRecognizer as UILongPressGestureRecognizer != null || otherGestureRecognizer as UILongPressGestureRecognizer != null) {
					retVal = false; //long tap
				}
				
				var r = ExtraUI.actionView3;
				if (r != null) {
					var tv = ExtraUI.actionView3.nv;
					while (tv != null) {
						tv = tv.Superview;
					}
				}
				
				return retVal;
			}
		}
	}
}
