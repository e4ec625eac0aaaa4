// Stand-in for UIKit's UIScreen (iOS): the one screen, a landscape iPad of 1024 x 768 points at scale 2.
using System;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	public partial class UIScreen : NSObject
	{
		internal const float host_scale = 2;
		static UIScreen main;

		public static UIScreen MainScreen { get { return main ?? (main = new UIScreen ()); } }
		public CGRect Bounds { get { return new CGRect (0, 0, 1024, 768); } }
		public nfloat Scale { get { return host_scale; } }
	}
}
