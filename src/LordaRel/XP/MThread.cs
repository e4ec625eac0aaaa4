using System;
using System.Threading;

namespace LordaRel.XP
{
	public static class MThread
	{
		// Runs cb on a thread of its own, after delay_ms.
		public static void Decouple (Action cb, int delay_ms)
		{
			var t = new Thread (() => {
				if (delay_ms > 0)
					Thread.Sleep (delay_ms);
				cb ();
			});
			t.IsBackground = true;
			t.Start ();
		}

		public static void Decouple (Action cb)
		{
			Decouple (cb, 0);
		}

		// Runs cb on the thread pool.
		public static void ASync (Action cb)
		{
			ThreadPool.QueueUserWorkItem (delegate {
				cb ();
			});
		}

		public static void Sleep (int ms)
		{
			Thread.Sleep (ms);
		}
	}
}
