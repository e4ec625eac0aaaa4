// Stand-in for iOS's main run loop: main-queue work, timers and the host's input commands, on one thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Foundation;

namespace iOSHost
{
	public static partial class MainLoop
	{
		static readonly object gate = new object ();
		static readonly Queue<Action> work = new Queue<Action> ();
		static readonly Queue<Action> commands = new Queue<Action> ();
		static readonly List<NSTimer> timers = new List<NSTimer> ();
		static readonly Stopwatch clock = Stopwatch.StartNew ();
		static bool quitting;

		public static Thread main_thread { get; private set; }
		public static bool is_main { get { return Thread.CurrentThread == main_thread; } }
		// seconds on the host's clock (touch timestamps, timers, animations)
		public static double now { get { return clock.Elapsed.TotalSeconds; } }

		public static void post (Action a)
		{
			lock (gate) {
				work.Enqueue (a);
				Monitor.PulseAll (gate);
			}
		}

		// runs a on the main thread and returns once it has run
		public static void invoke (Action a)
		{
			if (is_main || main_thread == null) {
				a ();
				return;
			}
			Exception error = null;
			using (var done = new ManualResetEventSlim ()) {
				post (() => {
					try { a (); } catch (Exception e) { error = e; } finally { done.Set (); }
				});
				done.Wait ();
			}
			if (error != null)
				throw new AggregateException (error);
		}

		// a command of the input runs only at the top of the loop, never inside another's pumping
		public static void post_command (Action a)
		{
			lock (gate) {
				commands.Enqueue (a);
				Monitor.PulseAll (gate);
			}
		}

		internal static void add_timer (NSTimer t)
		{
			lock (gate) {
				timers.Add (t);
				Monitor.PulseAll (gate);
			}
		}

		internal static void remove_timer (NSTimer t)
		{
			lock (gate)
				timers.Remove (t);
		}

		public static void quit ()
		{
			lock (gate) {
				quitting = true;
				Monitor.PulseAll (gate);
			}
		}

		// attached from the main thread itself: work continued after an await comes back to the loop
		internal static void attach (Thread t)
		{
			SynchronizationContext.SetSynchronizationContext (new main_context ());
			lock (gate) {
				main_thread = t;
				quitting = false;
				crash = null;
				work.Clear ();
				commands.Clear ();
				timers.Clear ();
			}
		}

		// the main loop: runs until quit
		internal static void run ()
		{
			while (true) {
				Action cmd = null;
				lock (gate) {
					if (quitting)
						return;
					if (commands.Count > 0 && work.Count == 0)
						cmd = commands.Dequeue ();
				}
				if (cmd != null)
					cmd ();
				else
					pump_once (0.05);
			}
		}

		// runs the loop (work and timers, not commands) for the given seconds: touch sequences and `wait`
		public static void pump (double seconds)
		{
			double end = now + seconds;
			do {
				pump_once (Math.Max (0, end - now));
			} while (now < end && !quitting);
		}

		// runs what is due, else waits up to max_wait seconds for something to come due
		static void pump_once (double max_wait)
		{
			Action a = null;
			NSTimer due = null;
			lock (gate) {
				if (work.Count > 0)
					a = work.Dequeue ();
				else {
					double t = now, next = t + max_wait;
					foreach (var tm in timers) {
						if (tm.host_fire_at <= t && (due == null || tm.host_fire_at < due.host_fire_at))
							due = tm;
						next = Math.Min (next, tm.host_fire_at);
					}
					if (due == null && commands.Count == 0 && !quitting && next > t)
						Monitor.Wait (gate, TimeSpan.FromSeconds (Math.Min (next - t, 1)));
				}
			}
			if (a != null)
				run_guarded (a);
			else if (due != null)
				run_guarded (due.host_fire_due);
		}

		// an exception that nothing catches ends the program, as on the device; in-process, the tests hear of it
		public static Exception crash { get; private set; }

		static void run_guarded (Action a)
		{
			try {
				a ();
			} catch (Exception e) when (UIKit.UIApplication.host_in_process) {
				Console.Error.WriteLine ("Unhandled exception on the main loop: " + e);
				crash = e;
				quit ();
			}
		}
	}

	class main_context : SynchronizationContext
	{
		public override void Post (SendOrPostCallback d, object state)
		{
			MainLoop.post (() => d (state));
		}

		public override void Send (SendOrPostCallback d, object state)
		{
			MainLoop.invoke (() => d (state));
		}
	}
}
