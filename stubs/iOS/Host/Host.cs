// Stand-in for iOS itself, as the program and its tests drive it: the input commands (touch screen, GPS, app switching) and the in-process host.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using CoreGraphics;
using UIKit;

namespace iOSHost
{
	public static partial class Host
	{
		static Thread thread;
		static Exception start_error;
		static readonly object starting = new object ();

		// starts the program on a new thread, which becomes the main thread; returns once it has launched (at once if it runs already)
		public static void Start (string delegateName = "AppDelegate")
		{
			lock (starting) {
				if (thread == null || !thread.IsAlive)
					start (delegateName);
			}
		}

		static void start (string delegateName)
		{
			UIApplication.host_in_process = true;
			start_error = null;
			using (var launched = new ManualResetEventSlim ()) {
				UIApplication.host_launched = launched.Set;
				thread = new Thread (() => {
					try {
						UIApplication.Main (new string[0], null, delegateName);
					} catch (Exception e) {
						start_error = e;
						launched.Set ();
					}
				}) { IsBackground = true, Name = "main" };
				thread.Start ();
				launched.Wait ();
			}
			if (start_error != null)
				throw new InvalidOperationException ("The program did not start", start_error);
		}

		// runs one input command on the main thread; returns what it printed
		public static string Command (string line)
		{
			var main = thread;
			if (main == null || !main.IsAlive)
				throw new InvalidOperationException ("The program is not running", MainLoop.crash);
			var output = new StringWriter ();
			Exception error = null;
			using (var done = new ManualResetEventSlim ()) {
				MainLoop.post_command (() => {
					try {
						run (line, output);
					} catch (Exception e) {
						error = e;
					} finally {
						done.Set ();
					}
				});
				while (!done.Wait (100))
					if (!main.IsAlive)
						throw new InvalidOperationException ("The program ended", MainLoop.crash);
			}
			error = error ?? MainLoop.crash;
			if (error != null)
				throw new InvalidOperationException ("Command failed: " + line, error);
			return output.ToString ();
		}

		public static void Quit ()
		{
			MainLoop.quit ();
			thread?.Join (5000);
			thread = null;
		}

		// the program's standard input: one command a line, run in turn on the main thread; its end is quit
		internal static void read_input (TextReader input, TextWriter output)
		{
			new Thread (() => {
				string line;
				while ((line = input.ReadLine ()) != null) {
					using (var done = new ManualResetEventSlim ()) {
						var l = line;
						MainLoop.post_command (() => {
							try {
								run (l, output);
								output.Flush ();
							} finally {
								done.Set ();
							}
						});
						done.Wait ();
					}
					if (line.Trim () == "quit")
						return;
				}
				MainLoop.quit ();
			}) { IsBackground = true, Name = "input" }.Start ();
		}

		class usage_error : Exception { }

		static double num (string[] a, int i)
		{
			double v;
			if (i >= a.Length || !double.TryParse (a [i], NumberStyles.Float, CultureInfo.InvariantCulture, out v))
				throw new usage_error ();
			return v;
		}
		static CGPoint pt (string[] a, int i) { return new CGPoint (num (a, i), num (a, i + 1)); }

		// one command, on the main thread
		static void run (string line, TextWriter output)
		{
			try {
				run_command (line, output);
			} catch (usage_error) {
				output.WriteLine ("bad command: " + line.Trim ());
			}
		}

		static void run_command (string line, TextWriter output)
		{
			var a = line.Trim ().Split ((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (a.Length == 0 || a [0].StartsWith ("#"))
				return;
			switch (a [0]) {
			case "tap":
				tap (pt (a, 1));
				break;
			case "doubletap":
				tap (pt (a, 1), false);
				MainLoop.pump (0.1);
				tap (pt (a, 1));
				break;
			case "longpress":
				stroke (new [] { new [] { pt (a, 1) }, new [] { pt (a, 1) } }, 1, 0.8);
				break;
			case "drag":
				// drag X1 Y1 X2 Y2 [X3 Y3 …] [FINGERS] [hold MS]: the fingers rest MS at the first point, then pass through the others
				double hold = 0;
				int n = a.Length;
				if (n > 2 && a [n - 2] == "hold") {
					hold = num (a, n - 1) / 1000;
					n -= 2;
				}
				int fingers = n % 2 == 0 ? (int)num (a, n - 1) : 1;
				int points = (n - 1) / 2;
				if (fingers < 1 || fingers > 5 || points < 2)
					throw new usage_error ();
				var path = Enumerable.Range (0, points).Select (k => Enumerable.Range (0, fingers).Select (i => offset (pt (a, 1 + 2 * k), i, fingers)).ToArray ()).ToArray ();
				stroke (path, 12, 0.3, hold);
				break;
			case "pinch":
				var c = pt (a, 1);
				double scale = num (a, 3), r0 = 60, r1 = r0 * scale;
				stroke (new [] { new [] { new CGPoint (c.X - r0, c.Y), new CGPoint (c.X + r0, c.Y) },
					new [] { new CGPoint (c.X - r1, c.Y), new CGPoint (c.X + r1, c.Y) } }, 12, 0.3);
				break;
			case "type":
				var text = line.Trim ().Substring (4).TrimStart ();
				var fr = UIResponder.host_first_responder;
				if (fr == null)
					output.WriteLine ("type: no text input has the focus");
				else
					fr.host_type (text);
				break;
			case "gps":
				CoreLocation.CLLocationManager.host_fix (num (a, 1), num (a, 2), a.Length > 3 ? num (a, 3) : -1, a.Length > 4 ? num (a, 4) : -1);
				break;
			case "background":
				UIApplication.SharedApplication.host_background ();
				break;
			case "foreground":
				UIApplication.SharedApplication.host_foreground ();
				break;
			case "wait":
				MainLoop.pump (num (a, 1) / 1000);
				break;
			case "views":
				UIView.host_layout_pass ();
				foreach (var w in UIApplication.SharedApplication.Windows)
					describe (w, 0, output);
				break;
			case "shot":
				if (a.Length < 2)
					throw new usage_error ();
				OpenGLES.EAGLContext.host_shot (line.Trim ().Substring (4).TrimStart ());
				break;
			case "quit":
				MainLoop.quit ();
				break;
			default:
				output.WriteLine ("unknown command: " + a [0]);
				break;
			}
		}

		// fingers side by side, 30 points apart, around p
		static CGPoint offset (CGPoint p, int i, int n) { return new CGPoint (p.X + (i - (n - 1) / 2.0) * 30, p.Y); }

		static void tap (CGPoint p, bool settle = true)
		{
			var t = Touches.begin (p);
			MainLoop.pump (0.05);
			Touches.end (t);
			if (settle)
				after ();
		}

		// fingers come down at the path's first points, rest there for hold seconds (trembling a point at its end),
		// move through the others, each leg in steps over the given seconds, and lift
		static void stroke (CGPoint[][] path, int steps, double seconds, double hold = 0)
		{
			var touches = Touches.begin (path [0]);
			if (hold > 0) {
				MainLoop.pump (hold);
				Touches.move (touches, path [0].Select ((f, i) => tremble (f, path [1] [i])).ToArray ());
			}
			for (int leg = 1; leg < path.Length; leg++) {
				CGPoint[] from = path [leg - 1], to = path [leg];
				if (steps <= 1)
					MainLoop.pump (seconds);
				else
					for (int s = 1; s <= steps; s++) {
						MainLoop.pump (seconds / steps);
						double k = (double)s / steps;
						Touches.move (touches, from.Select ((f, i) => new CGPoint (f.X + (to [i].X - f.X) * k, f.Y + (to [i].Y - f.Y) * k)).ToArray ());
					}
			}
			MainLoop.pump (0.016);
			Touches.end (touches);
			after ();
		}

		// a point from p towards q
		static CGPoint tremble (CGPoint p, CGPoint q)
		{
			double dx = q.X - p.X, dy = q.Y - p.Y, d = Math.Sqrt (dx * dx + dy * dy);
			return d < 1 ? p : new CGPoint (p.X + dx / d, p.Y + dy / d);
		}

		// lets the recognisers that wait for more taps give up, and what the touches started run a moment
		static void after ()
		{
			while (Touches.busy)
				MainLoop.pump (0.05);
			MainLoop.pump (0.05);
		}

		// the view tree: class, frame, hidden/alpha and what the view shows, one line a view
		static void describe (UIView v, int depth, TextWriter output)
		{
			var f = v.Frame;
			var line = string.Format (CultureInfo.InvariantCulture, "{0}{1} ({2:0.#},{3:0.#},{4:0.#},{5:0.#})", new string (' ', depth * 2), v.GetType ().Name, (double)f.X, (double)f.Y, (double)f.Width, (double)f.Height);
			if (v.Hidden)
				line += " hidden";
			if (v.Alpha < 1)
				line += string.Format (CultureInfo.InvariantCulture, " alpha={0:0.##}", (double)v.Alpha);
			var d = v.host_describe ();
			if (!string.IsNullOrEmpty (d))
				line += " " + d;
			output.WriteLine (line);
			foreach (var s in v.Subviews)
				describe (s, depth + 1, output);
		}
	}
}
