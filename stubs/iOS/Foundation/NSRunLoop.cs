// Stand-in for Foundation's NSRunLoop (iOS): the main run loop and its mode names.
using System;
using iOSHost;

namespace Foundation
{
	public partial class NSRunLoop : NSObject
	{
		static NSRunLoop main;

		public static readonly NSString NSDefaultRunLoopMode = new NSString ("kCFRunLoopDefaultMode");
		public static readonly NSString NSRunLoopCommonModes = new NSString ("kCFRunLoopCommonModes");

		// one loop: the main thread's (timers and display links all run there)
		public static NSRunLoop Main { get { return main ?? (main = new NSRunLoop ()); } }
		public static NSRunLoop Current { get { return Main; } }

		public void AddTimer (NSTimer timer, NSString forMode) { timer.host_schedule (); }
	}
}
