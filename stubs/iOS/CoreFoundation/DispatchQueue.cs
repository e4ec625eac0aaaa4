// Stand-in for CoreFoundation's DispatchQueue (iOS GCD): the main queue runs on the main loop, the global queues on the thread pool.
using System;
using System.Threading;
using iOSHost;

namespace CoreFoundation
{
	public enum DispatchQueuePriority : long { High = 2, Default = 0, Low = -2, Background = short.MinValue }

	public partial class DispatchQueue
	{
		static readonly DispatchQueue main = new DispatchQueue ("com.apple.main-thread", true);
		readonly bool is_main;

		DispatchQueue (string label, bool is_main)
		{
			Label = label;
			this.is_main = is_main;
		}

		public string Label { get; private set; }
		public static DispatchQueue MainQueue { get { return main; } }
		public static DispatchQueue GetGlobalQueue (DispatchQueuePriority priority) { return new DispatchQueue ("com.apple.root." + priority.ToString ().ToLowerInvariant (), false); }

		public void DispatchAsync (Action action)
		{
			if (is_main)
				MainLoop.post (action);
			else
				ThreadPool.QueueUserWorkItem (_ => action ());
		}

		// waits until the block has run; from the main thread onto the main queue this is a deadlock, as on the device
		public void DispatchSync (Action action)
		{
			if (!is_main)
				action ();
			else if (MainLoop.is_main)
				throw new InvalidOperationException ("DispatchSync onto the main queue from the main thread would deadlock");
			else
				MainLoop.invoke (action);
		}
	}
}
