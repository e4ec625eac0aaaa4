/*
 * Presents an iOS OpenGL ES view that draws its Scene once per display-link tick and turns pan and
 * pinch gestures into scene movement and zoom. The constructor creates the Scene, configures the
 * layer, initialises XGL and installs the gestures. MyRun then creates the frame buffer and starts
 * the display link, whose drawFrame selector leads to OnRenderFrame and then to Scene.DrawGLScene.
 * When a pan is released, motion is handed to a POP decay animation seeded with the current offset
 * and the release velocity, and any new touch stops it.
 */
using Foundation;
using System;

using UIKit;
using OpenGLES;
using OpenTK.Platform.iPhoneOS;
using OpenTK;
using OpenTK.Graphics.ES11;
using CoreAnimation;
using CoreGraphics;
using System.Diagnostics;
using ObjCRuntime;


using OBLADOR;
using MainSpace;

namespace LordaRel.IOSLib
{
	[Register ("EAGLView")]
	public class EAGLView : iPhoneOSGameView
	{
		private OBLADOR.Scene scene;

		/// <summary>
		/// Number of display refreshes per drawn frame, passed to CADisplayLink.FrameInterval.
		/// </summary>
		private int frameInterval;
		CADisplayLink displayLink;
		/// <summary>
		/// isAnimating tracks whether the display link is running; animating tracks whether a pan
		/// decay animation is in flight.
		/// </summary>
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		bool isAnimating =false;
		bool animating =false;

		UIPanGestureRecognizer g1;
		UIPinchGestureRecognizer g2 = null;
		Stopwatch sw;
		CGPoint startPoint;
		CGPoint lastPoint;

		/// <summary>
		/// Pinch scale at the previous callback, used to turn the recognizer's cumulative scale
		/// into a per-callback factor. Began sets it before any Changed callback reads it.
		/// </summary>
		double lastScale;

		[Export("layerClass")]
		public  static Class GetLayerClass ()
		{
			var res = iPhoneOSGameView.GetLayerClass ();
			return res;
		}

		/// <summary>
		/// The frame buffer is not created here; MyRun must be called before anything is drawn.
		/// </summary>
		public EAGLView (CGRect frame) : base (frame)
		{
			scene = new OBLADOR.Scene ();
			this.LayerRetainsBacking = true;
			this.LayerColorFormat = EAGLColorFormat.RGBA8;
			this.MultipleTouchEnabled = true;

			XGL.Init ();

			GestureInit ();
			this.ContentScaleFactor = 2.0f;
			this.ContextRenderingApi = EAGLRenderingAPI.OpenGLES2;

			XGL.ResizeGLScene ((int)frame.Width, (int)frame.Height);

	
		}

		/// <summary>
		/// The frame buffer has to exist before the display link starts calling drawFrame.
		/// </summary>
		public void MyRun ()
		{
			CreateFrameBuffer ();
			StartAnimating ();
		}

		public void extra_init()
		{
				
		}


		/// <summary>
		/// Exported so the display link can call it through the drawFrame selector.
		/// </summary>
		[Export ("drawFrame")]
		void DrawFrame ()
		{
			OnRenderFrame (new FrameEventArgs ());
		}

		public bool IsAnimating {
			get {
				return isAnimating;
			}
			private set {
				isAnimating = value;
			}
		}

		/// <summary>
		/// Rejects values that are not positive. While running, it stops and restarts, which also
		/// destroys and recreates the frame buffer so the new interval takes effect.
		/// </summary>
		public int FrameInterval {
			get {
				return frameInterval;
			}
			set {
				if (value <= 0)
					throw new ArgumentException ();
				frameInterval = value;

				if (IsAnimating) {
					StopAnimating ();
					MyRun ();
				}
			}
		}

		public void StartAnimating ()
		{
			if (IsAnimating)
				return;

			displayLink = UIScreen.MainScreen.CreateDisplayLink (this, new Selector ("drawFrame"));
			displayLink.FrameInterval = frameInterval;
			displayLink.AddToRunLoop (NSRunLoop.Current, NSRunLoop.NSDefaultRunLoopMode);

			IsAnimating = true;
		}

		/// <summary>
		/// Invalidating the link takes it off the run loop. The frame buffer is destroyed, so a
		/// later MyRun recreates it.
		/// </summary>
		public void StopAnimating ()
		{
			if (!IsAnimating)
				return;

			displayLink.Invalidate ();
			displayLink = null;
			DestroyFrameBuffer ();

			IsAnimating = false;
		}

		protected override void ConfigureLayer (CAEAGLLayer eaglLayer)
		{
			eaglLayer.Opaque = true;
		}

		public override void LayoutSubviews ()
		{
			base.LayoutSubviews ();
			XGL.ResizeGLScene ((int)this.Bounds.Width, (int)this.Bounds.Height);
		}

		/// <summary>
		/// MakeCurrent comes before drawing so the GL calls target this view's context, and
		/// SwapBuffers presents the finished frame.
		/// </summary>
		protected override void OnRenderFrame (FrameEventArgs e)
		{
			base.OnRenderFrame (e);

			MakeCurrent ();
			scene.DrawGLScene ();
			SwapBuffers ();
		}



		public override void TouchesMoved (NSSet touches, UIEvent evt)
		{
			var touch = touches.AnyObject as UITouch;
			base.TouchesMoved (touches, evt);
		}

		void GestureInit ()
		{
			g1 = new UIPanGestureRecognizer (g => {
				var state = g1.State;
				switch (state) {
				case UIGestureRecognizerState.Began:
					{
						// Records where the pan started and starts timing it, for the flick test
						// on release.
						lastPoint = g1.LocationInView (this);
						startPoint = lastPoint;
						sw = new Stopwatch ();
						sw.Start ();
					}
					break;
				case UIGestureRecognizerState.Changed: 
					{
						// Sends only the movement since the previous callback, with y negated to
						// flip UIKit's downward axis. Each component is truncated to int while
						// lastPoint still advances, so a 0.7 point move sends 0 and the fraction
						// is lost.
						var lastPoint = this.lastPoint;
						var newPoint = g1.LocationInView (this); 
						SceneView.deltaDxDy ((int)(newPoint.X - lastPoint.X), (-1) * (int)(newPoint.Y - lastPoint.Y), false);
						this.lastPoint = newPoint;
						break;
					}
				case UIGestureRecognizerState.Ended:
					{
						// A short, quick flick doubles the velocity. For example, 150 ms and 10
						// points with velocity (300, -100) becomes (600, -200), and after the y
						// flip the decay receives (600, 200).
						lastPoint = g1.LocationInView (this);
						var vel = g1.VelocityInView (this);
						var pt0 = startPoint;
						var pt1 = lastPoint;
						var dist = Math.Sqrt ((pt1.X - pt0.X) * (pt1.X - pt0.X) + (pt1.Y - pt0.Y) * (pt1.Y - pt0.Y));
						if ((sw.ElapsedMilliseconds < 200) && (dist < 20)) {
							vel = new CGPoint (vel.X * 2, vel.Y * 2);
						}
						var val1 = new CGPoint (SceneView.dx, SceneView.dy);
						var val2 = new CGPoint (vel.X, (-1) * vel.Y);
						animating = true;
						decay (this, val1, val2, "thingMove", () => {
							animating = false;
							Log.imsg ("DECAY_ANI complete");
						});

						Log.imsg ("Pan gesture TIME:{0} DIST:{1}", sw.ElapsedMilliseconds, dist);


					}
					break;
				}
			});
			// Limited to one touch, leaving two-finger input to the pinch recognizer.
			g1.MaximumNumberOfTouches = 1;
			AddGestureRecognizer (g1);

			g2 = new UIPinchGestureRecognizer (() =>
			{
				var state = g2.State;
				switch (state)
				{
				case UIGestureRecognizerState.Began: 
					{
						break;
					} 
				case UIGestureRecognizerState.Changed: 
					{
						// Passes the ratio to the previous scale. For example, moving from 1.2 to
						// 1.32 applies a factor of 1.1.
						fancy_scale_change (g2.LocationInView (this), g2.Scale / lastScale);
						break;
					} 
				case UIGestureRecognizerState.Cancelled: 
					{
						break;
					} 
				case UIGestureRecognizerState.Ended: 
					{
						break;
					} 
				}
				lastScale = (double)g2.Scale;
			});
			AddGestureRecognizer (g2);
		}

		/// <summary>
		/// Does nothing unless a decay is in flight; otherwise it removes the thingMove animation.
		/// </summary>
		void decay_stop ()
		{
			if (!animating)
				return;
			
			Log.imsg ("DECAY_ANI stopped");

			this.pop_removeAnimationForKey ("thingMove");

			animating = false;
		}

		/// <summary>
		/// Reuses the decay animation under key if one exists, and resets its start value, velocity
		/// and completion callback on every call.
		/// </summary>
		public void decay(object obj, CGPoint val, CGPoint velocity, string key, Action cb)
		{
			var decay = obj.pop_animationForKey (key) as POPDecayAnimation;
			if (decay == null) {
				decay = POPDecayAnimation.animationWithPropertyNamed ("thingMove");
				Log.imsg ("DECAY_ANI (new)");
			} else {
				Log.imsg ("DECAY_ANI (reused)");
			}

			decay.fromValue = new POPValue (val);
			decay.velocity = new POPValue (velocity);
			decay.Delegate = new AniDoneDelegate (cb);	

			decay.deceleration = 0.996999979019165;

			Log.imsg ("DECAY_ANI (added1)");

			obj.pop_addAnimation (decay, key);	

			Log.imsg ("DECAY_ANI (added2)");	

		}

		/// <summary>
		/// Any new touch stops a running decay, so the finger takes over from the coasting motion.
		/// </summary>
		public override void TouchesBegan (NSSet touches, UIEvent evt)
		{
			base.TouchesBegan (touches, evt);

			decay_stop ();
		}

		public void start_fade_transition()
		{
		}	


		public void SetScaleFactor(float scale)
		{
			ContentScaleFactor = scale;
		}

		/// <summary>
		/// Applies the scale factor; pt is only logged.
		/// </summary>
		public void fancy_scale_change(CGPoint pt, double dscale)
		{
			SceneView.deltaScale (dscale, false);
			Console.WriteLine("PT = {0}", pt);
		}

	}
}
