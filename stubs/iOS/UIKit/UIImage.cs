// Stand-in for UIKit's UIImage (iOS): images loaded from files, the bundle or data, backed by SkiaSharp.
using System;
using Foundation;
using CoreGraphics;

namespace UIKit
{
	public partial class UIImage : NSObject
	{
	}
}
