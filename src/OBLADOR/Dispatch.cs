/*
 * Runs callbacks in two stages: an optional background step on a high-priority Grand Central
 * Dispatch queue, then a step run synchronously on the main queue, with Main, Pool and Async
 * choosing which stage each callback fills. Timer builds on Main to run an action once on the main
 * queue after a delay. The static benchmark helpers time repeated calls, task continuations and
 * thread start-ups against the shared builder foo, log a rate and append a summary to bar. Mime
 * picks a content type from a file name by the first matching substring.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using Foundation;
using CoreFoundation;

namespace OBLADOR
{
	public class Dispatch
	{
		/// <summary>
		/// Passing null as the background callback sends cb1 straight to the main queue, where it
		/// runs synchronously.
		/// </summary>
		public static void Main (Action<bool> cb1)
		{
			Async (null, cb1);
		}

		public static void Pool (Action<bool> cb1, Action<bool> cb2)
		{
			Async (cb1, cb2);
		}

		public static void Async (Action<bool> cb1)
		{
			Async (cb1, null);
		}

		public static void Async (Action<bool> cb1, Action<bool> cb2)
		{
			async_gcd (cb1, cb2);
		}

		public static void async_gcd(Action<bool> cb1, Action<bool> cb2)
		{
			// With no background work, cb2 runs on the main queue and the caller blocks until it
			// returns.
			if (cb1 == null) {
				DispatchQueue.MainQueue.DispatchSync (delegate {
					if (cb2 != null)
						cb2 (true);
				});

				return;
			}

			// Returns at once; cb1 runs on the global queue, and only after it returns is cb2 sent
			// to the main queue, with the background block waiting for it to finish.
			DispatchQueue.GetGlobalQueue ((DispatchQueuePriority.High)).DispatchAsync (delegate {
				if (cb1 != null)
					cb1 (true);

				DispatchQueue.MainQueue.DispatchSync (delegate {
					if (cb2 != null)
						cb2 (true);
				});

			});
		}

		/// <summary>
		/// Same two-stage order as async_gcd, but the first stage uses the .NET thread pool and the
		/// second goes through XThread.InvokeOnMainThread.
		/// </summary>
		public static void async_sharp(Action<bool> cb1, Action<bool> cb2)
		{
			if (cb1 == null) {
				XThread.InvokeOnMainThread(delegate {
					if (cb2 != null)
						cb2 (true);
				});

				return;
			}

			ThreadPool.QueueUserWorkItem(delegate(object a) {
				if (cb1 != null)
					cb1 (true);

				XThread.InvokeOnMainThread(delegate {
					if (cb2 != null)
						cb2 (true);
				});
			}, null);

		}

		/// <summary>
		/// Fires once: because Main blocks until cb has run on the main queue, Stop runs only after
		/// cb finishes. The timer is returned so the caller can stop it before it fires.
		/// </summary>
		public static System.Timers.Timer Timer(Action cb, int ms)
		{
			var tm = new System.Timers.Timer(ms);

			tm.Elapsed += (object o, System.Timers.ElapsedEventArgs e) => {
				Main(delegate(bool obj) {
					cb();
				});
				tm.Stop();
			};
			tm.Start();

			return tm;
		}

		/// <summary>
		/// Iteration count for Tester2 and Tester3 and the numerator of their rate; Tester1 shadows
		/// it with its own local.
		/// </summary>
		static int n = 16666;
		/// <summary>
		/// Threads started by Tester3 that have not yet finished: each is incremented before its
		/// thread starts and decremented by that thread.
		/// </summary>
		static int counter1 = 0;
		static int counter2 = 0;

		public static void run_benchmark()
		{
		}

		/// <summary>
		/// Each tester replaces foo before its loop, so the length logged afterwards counts the
		/// appends made by that run alone.
		/// </summary>
		static StringBuilder foo;
		static StringBuilder bar;
		/// <summary>
		/// Shared by Tester3 and log_complete, which stops it once every thread has finished.
		/// </summary>
		static Stopwatch sw = new Stopwatch();

		static void PlainFnSyncA()
		{
		}

		static void PlainFnSyncB()
		{
			foo.Append("a");
		}

		static void PlainFnSyncC()
		{
			foo.Append("a");
			foo.Append("a");
			foo.Append("a");
			foo.Append("a");
			foo.Append("a");
		}



		static async Task<int> AwaitAsyncA(Task<int> task)
		{
			return await task;
		}

		static async Task<int> AwaitAsyncB(Task<int> task)
		{
			foo.Append("a");
			return await task;
		}

		static async Task<int> AwaitAsyncC(Task<int> task)
		{
			foo.Append("a");
			foo.Append("a");
			foo.Append("a");
			foo.Append("a");
			foo.Append("a");
			return await task;
		}

		/// <summary>
		/// The continuation returns the antecedent's result unchanged, and ExecuteSynchronously
		/// asks for it to run on the completing thread rather than be queued.
		/// </summary>
		static Task<int> TaskAsyncA(Task<int> task)
		{
			return task.ContinueWith<int>((Task<int> t) => { return t.Result; }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
		}

		static Task<int> TaskAsyncB(Task<int> task)
		{
			foo.Append("a");
			return task.ContinueWith<int>((Task<int> t) => { return t.Result; }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
		}

		static Task<int> TaskAsyncC(Task<int> task) 
		{
			foo.Append("a");
			foo.Append("b");
			foo.Append("c");
			foo.Append("d");
			foo.Append("e");
			return task.ContinueWith<int>((Task<int> t) => { return t.Result; }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
		}

		/// <summary>
		/// Rate f is calls per millisecond; for example, 10,000,000 calls in 2,000 ms give f =
		/// 5,000, and the logged second figure is 1,000,000 / 5,000 = 200.
		/// </summary>
		static void Tester1(string name, Action func)
		{
			int n = 10000000;
			foo  = new StringBuilder (n*10);
			Stopwatch sw = new Stopwatch ();
			sw.Start ();
			for (int i = 0; i < n; i++) {
				func ();
			}
			sw.Stop ();
			var f = n / (float)sw.ElapsedMilliseconds;
			Log.imsg ("{0}: freq={1}ps t={2}us (sample={3}ms)", name, f, 1000000.0f/f, sw.ElapsedMilliseconds);
			bar.Append (string.Format ("{0} len={1}, ", name, foo.Length));
		}

		/// <summary>
		/// Each call gets an already completed task, and Wait blocks until its result is ready, so
		/// the n calls run one after another.
		/// </summary>
		static void Tester2(string name, Func<Task<int>, Task<int>> func)
		{
			foo  = new StringBuilder (n*10);
			Stopwatch sw = new Stopwatch ();
			sw.Start ();
			for (int i = 0; i < n; i++) {
				func(Task.FromResult<int>(0)).Wait();
			}
			sw.Stop ();
			var f = n / (float)sw.ElapsedMilliseconds;
			Log.imsg ("{0}: freq={1}ps t={2}us (sample={3}ms)", name, f, 1000000.0f/f, sw.ElapsedMilliseconds);
			bar.Append (string.Format ("{0} len={1}, ", name, foo.Length));
		}

		static string name;
		/// <summary>
		/// Starts two background threads per iteration, 33,332 in all for n = 16666, and logs
		/// progress whenever i is a multiple of n / 100 = 166.
		/// </summary>
		static void Tester3(string xname, Action func)
		{
			foo  = new StringBuilder (1000000);
			sw.Start ();
			name = xname;
			for (int i = 0; i < n; i++) {
				Interlocked.Increment (ref counter1);
				Interlocked.Increment (ref counter2);
				var t1 = new Thread (delegate () {
					Interlocked.Decrement (ref counter1);
				});
				t1.IsBackground = true;
				t1.Start ();

				var t2 = new Thread (delegate () {
					Interlocked.Decrement (ref counter2);
				});
				t2.IsBackground = true;
				t2.Start ();
				if ((i % (n / 100)) == 0)
					Log.imsg ("i={0} incomplete: N={1} H={2}", i, counter1, counter2);
			}
			log_complete ();
		}

		/// <summary>
		/// Contains no await, so it runs synchronously on the caller's thread, polling every 100 ms
		/// until both counters reach zero before timing and logging.
		/// </summary>
		static async void log_complete()
		{
			for(;;) {
				Thread.Sleep (100);
				Log.imsg ("i={0} incomplete: N={1} H={2}", n, counter1, counter2);
				if (counter1==0 && counter2==0)
					break;
			}

			sw.Stop ();
			var f = n / (float)sw.ElapsedMilliseconds;
			Log.imsg ("{0}: freq={1}ps t={2}us (sample={3}ms)", name, f, 1000000.0f/f, sw.ElapsedMilliseconds);
			bar.Append (string.Format ("{0} len={1}, ", name, foo.Length));
		}

		public static void try_more()
		{
			// The local is fixed at 0, so the message reports BAD with n=0.
			int foo = 0;
			Log.imsg ("C NAVLIB Test {0} (n={1})", foo == 42 ? "OK" : "BAD", foo);
		}
	}

	public class Mime
	{
		public Mime ()
		{
		}

		/// <summary>
		/// Lowercases the name, so a null name throws, then tests substrings in order and returns
		/// the first match. The order matters: "feed.rss.xml" hits "rss.xml" before ".xml", and
		/// ".htm" also matches ".html". Anything unmatched falls back to application/octet-stream.
		/// </summary>
		public static string content_type(string fname)
		{
			fname = fname.ToLower ();
			if (fname.Contains (".mp3"))
				return "audio/mpeg";
			if (fname.Contains (".mp4"))
				return "video/mp4";
			if (fname.Contains (".mpeg"))
				return "video/mpeg";
			if (fname.Contains (".ogg"))
				return "video/ogg";
			if (fname.Contains (".quicktime"))
				return "video/quicktime";
			if (fname.Contains (".webm"))
				return "video/webm";
			if (fname.Contains (".wmv"))
				return "video/x-ms-wmv";
			if (fname.Contains (".flv"))
				return "video/x-flv";
			if (fname.Contains (".avi"))
				return "video/avi";
			if (fname.Contains (".jpg"))
				return "image/JPEG";
			if (fname.Contains (".jpg"))
				return "image/JPEG";
			if (fname.Contains (".jpeg"))
				return "image/JPEG";
			if (fname.Contains (".gif"))
				return "image/GIF";
			if (fname.Contains (".png"))
				return "image/PNG";
			if (fname.Contains (".htm"))
				return "text/HTML;";
			if (fname.Contains (".sgml"))
				return "text/sgml";
			if (fname.Contains (".htc"))
				return "text/x-component";
			if (fname.Contains ("rss.xml"))
				return "application/rss+xml";
			if (fname.Contains (".xml"))
				return "application/xml";
			if (fname.Contains (".css"))
				return "text/css";
			if (fname.Contains (".txt"))
				return "text/plain";
			if (fname.Contains (".js"))
				return "text/javascript";
			if (fname.Contains (".wml"))
				return "text/vnd.wap.wml";
			if (fname.Contains (".wap"))
				return "text/vnd.wap.wml";
			if (fname.Contains (".exe"))
				return "application/octet-stream";
			if (fname.Contains (".doc"))
				return "application/octet-stream";
			if (fname.Contains (".xls"))
				return "application/octet-stream";
			if (fname.Contains (".com"))
				return "application/octet-stream";
			if (fname.Contains (".zip"))
				return "application/x-zip-compressed";
			if (fname.Contains (".jnlp"))
				return "application/x-java-jnlp-file";
			if (fname.Contains (".jar"))
				return "application/java-archive";
			if (fname.Contains (".torrent"))
				return "application/x-bittorrent";
			if (fname.Contains (".tor"))
				return "application/x-bittorrent";
			if (fname.Contains (".eml"))
				return "message/rfc822";
			if (fname.Contains (".vcf"))
				return "text/x-vcard";
			if (fname.Contains (".csv"))
				return "text/csv";
			if (fname.Contains (".swf"))
				return "application/x-shockwave-flash";
			if (fname.Contains (".woff"))
				return "application/font-woff";
			return "application/octet-stream";
		}
	}

	public class CN
	{
		public CN ()
		{
		}
	}
}
