// Stand-in for Foundation's NSTimer (iOS): one-shot and repeating timers fired by the main run loop.
using System;
using iOSHost;

namespace Foundation
{
	public partial class NSTimer : NSObject
	{
		readonly Action<NSTimer> action;
		readonly double interval;
		readonly bool repeats;
		internal double host_fire_at;

		NSTimer (double seconds, bool repeats, Action<NSTimer> action)
		{
			interval = Math.Max (seconds, repeats ? 0.0001 : 0);
			this.repeats = repeats;
			this.action = action;
			host_fire_at = MainLoop.now + interval;
			valid = true;
		}

		bool valid;

		public static NSTimer CreateScheduledTimer (double seconds, Action<NSTimer> action) { return schedule (new NSTimer (seconds, false, action)); }
		public static NSTimer CreateScheduledTimer (TimeSpan when, Action<NSTimer> action) { return CreateScheduledTimer (when.TotalSeconds, action); }
		public static NSTimer CreateRepeatingScheduledTimer (double seconds, Action<NSTimer> action) { return schedule (new NSTimer (seconds, true, action)); }
		public static NSTimer CreateRepeatingScheduledTimer (TimeSpan when, Action<NSTimer> action) { return CreateRepeatingScheduledTimer (when.TotalSeconds, action); }

		static NSTimer schedule (NSTimer t)
		{
			MainLoop.add_timer (t);
			return t;
		}

		internal void host_schedule () { schedule (this); }

		public void Fire ()
		{
			if (!valid)
				return;
			action?.Invoke (this);
			if (!repeats)
				Invalidate ();
		}

		// called by the main loop when the fire date has come
		internal void host_fire_due ()
		{
			if (repeats) {
				host_fire_at += interval;
				if (host_fire_at <= MainLoop.now)
					host_fire_at = MainLoop.now + interval;
			} else
				MainLoop.remove_timer (this);
			Fire ();
		}

		public void Invalidate ()
		{
			valid = false;
			MainLoop.remove_timer (this);
		}

		protected override void Dispose (bool disposing)
		{
			if (disposing)
				Invalidate ();
			base.Dispose (disposing);
		}
	}
}
