// Stand-in for CoreAnimation's CALayer (iOS): geometry, appearance, sublayers and animations by key.
using System;
using Foundation;
using CoreGraphics;

namespace CoreAnimation
{
	public partial class CALayer : NSObject
	{
	}
}
