// Stand-in for UIKit's UIEvent (iOS): a touch event with its time.
using System;
using Foundation;

namespace UIKit
{
	public partial class UIEvent : NSObject
	{
		public double Timestamp { get; internal set; }
	}
}
