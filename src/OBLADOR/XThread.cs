/*
 * Runs an action on the main thread and blocks the caller until it finishes, sleeping 1 ms between
 * polls.
 */
using System;

using System.Threading;
using Foundation;
using OpenTK;
using CoreAnimation;

using UIKit;

using CoreFoundation;


namespace OBLADOR
{
	public class XThread
	{
		public XThread ()
		{
		}

		static public	void		InvokeOnMainThread(Action cb)
		{
			if (NSThread.IsMain) { cb(); return; }
			bool	done = false;
			// finally sets done even if cb throws, so the waiting thread still returns.
			MainSpace.AppDelegate.instance.BeginInvokeOnMainThread(() => { try { cb(); } finally { done = true; }	});
			while (!Volatile.Read(ref done)) { Thread.Sleep(1); }
		}
		static public void Abort()
		{
			Environment.Exit(0);
		}
	}

}
