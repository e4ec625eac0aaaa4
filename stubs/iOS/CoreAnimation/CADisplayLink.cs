// Stand-in for CoreAnimation's CADisplayLink (iOS): a 60 Hz screen refresh callback, riding on the host's main run loop.
using System;
using Foundation;
using ObjCRuntime;

namespace CoreAnimation
{
	public partial class CADisplayLink : NSObject
	{
		const double host_refresh = 1 / 60.0;
		Action action;
		NSTimer timer;
		nint frame_interval = 1;

		public static CADisplayLink Create (Action action)
		{
			return new CADisplayLink { action = action };
		}

		// calls the target's method exported under the selector's name
		public static CADisplayLink Create (NSObject target, Selector sel)
		{
			return Create (() => sel.host_invoke (target, null));
		}

		public bool Paused { get; set; }
		public double Duration { get { return host_refresh * frame_interval; } }

		public nint FrameInterval {
			get { return frame_interval; }
			set {
				frame_interval = value < 1 ? 1 : value;
				if (timer != null) {
					timer.Invalidate ();
					schedule ();
				}
			}
		}

		public void AddToRunLoop (NSRunLoop runloop, NSString mode)
		{
			if (timer == null)
				schedule ();
		}

		void schedule ()
		{
			timer = NSTimer.CreateRepeatingScheduledTimer (Duration, t => {
				if (Paused)
					return;
				action ();
			});
		}

		public void Invalidate ()
		{
			timer?.Invalidate ();
			timer = null;
		}
	}
}
