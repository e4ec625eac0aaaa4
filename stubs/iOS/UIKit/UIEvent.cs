// Stand-in for UIKit's UIEvent (iOS): a touch event with its time and all touches down.
using System;
using System.Linq;
using Foundation;

namespace UIKit
{
	public enum UIEventType : long { Touches, Motion, RemoteControl, Presses }

	public partial class UIEvent : NSObject
	{
		internal UITouch[] host_touches = new UITouch[0];

		public double Timestamp { get; internal set; }
		public UIEventType Type { get { return UIEventType.Touches; } }
		public NSSet AllTouches { get { return new NSSet (host_touches); } }
		public NSSet TouchesForView (UIView view) { return new NSSet (host_touches.Where (t => t.View == view).ToArray ()); }
		public NSSet TouchesForWindow (UIWindow window) { return new NSSet (host_touches.Where (t => t.Window == window).ToArray ()); }
	}
}
