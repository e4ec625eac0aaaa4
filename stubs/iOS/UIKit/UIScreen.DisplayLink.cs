// Stand-in for UIKit's UIScreen (iOS), its display link part: see CoreAnimation/CADisplayLink.cs.
using CoreAnimation;
using Foundation;
using ObjCRuntime;

namespace UIKit
{
	public partial class UIScreen
	{
		public CADisplayLink CreateDisplayLink (NSObject target, Selector sel)
		{
			return CADisplayLink.Create (target, sel);
		}
	}
}
