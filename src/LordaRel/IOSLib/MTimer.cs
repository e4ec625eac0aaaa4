/*
 * Runs a callback once after a delay, through either an NSTimer or Task.Delay, as chosen by the
 * static apple_timer flag when the timer is created. CreateScheduledTimer and setTimeout convert
 * their arguments and end in Delay. Invalidate stops whichever mechanism was set up.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Foundation;

using OBLADOR;

namespace LordaRel.IOSLib
{
	public class MTimer
	{
		public NSTimer timer2;
		public static bool apple_timer = false;

		CancellationTokenSource cancel;
		public System.Timers.Timer timer;
		
		public MTimer()
		{
		}

		//-----------------------------------------------------------------------------------------

		public static MTimer CreateScheduledTimer(double sec, Action cb)
		{
			// Seconds become milliseconds here, e.g. 1.5 becomes 1500.
			MTimer t = LordaRel.IOSLib.MTimer.setTimeout (cb, sec * 1000);
			return t;
		}

		public static MTimer setTimeout(Action cb, double msec)
		{
			return LordaRel.IOSLib.MTimer.Delay (msec, cb);
		}

		public static MTimer Delay(double msec, Action cb)
		{
			MTimer t = new MTimer ();
			if (apple_timer) {
				t.timer2 = 
					NSTimer.CreateScheduledTimer (msec / 1000, (dummy) => {
						if (cb != null) cb();        
					});
			} else {
				t.cancel = new CancellationTokenSource ();
				// The delay is truncated to whole milliseconds, e.g. 1500.7 becomes 1500.
				t.AwaitDelay ((int)msec, cb);
			}
			return t;
		}

		async void AwaitDelay(double msec, Action cb)
		{
			try {
				await Task.Delay ((int)msec, cancel.Token);
			} catch(Exception) {
				Log.imsg ("Timer cancelled!");
				return;
			}
			if (cb != null) cb ();
		}

		public void Invalidate()
		{
			if (timer != null) {
				timer.Stop ();
				timer = null;
			}

			if (timer2 != null) {
				timer2.Invalidate ();
				timer2 = null;
			}

			if (cancel != null) {
				cancel.Cancel ();
			}
		}
		public bool Running()
		{
			if (timer2 == null && timer == null) {
				return false;
			} else {
				return true;
			}
		}
	}
}
