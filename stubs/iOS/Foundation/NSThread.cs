// Stand-in for Foundation's NSThread (iOS): whether the caller runs on the main thread, the host's main loop.
using iOSHost;

namespace Foundation
{
	public class NSThread : NSObject
	{
		public static bool IsMain { get { return MainLoop.is_main; } }
	}
}
