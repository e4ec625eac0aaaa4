// Stand-in for UIKit's UIApplicationDelegate (iOS): the app's life-cycle calls, made by the host.
using System;
using Foundation;

namespace UIKit
{
	public partial class UIApplicationDelegate : UIResponder
	{
		public virtual UIWindow Window { get; set; }
		public virtual bool FinishedLaunching (UIApplication application, NSDictionary launchOptions) { return true; }
		public virtual void FinishedLaunching (UIApplication application) { }
		public virtual void OnActivated (UIApplication application) { }
		public virtual void OnResignActivation (UIApplication application) { }
		public virtual void DidEnterBackground (UIApplication application) { }
		public virtual void WillEnterForeground (UIApplication application) { }
		public virtual void WillTerminate (UIApplication application) { }
		public virtual void ReceiveMemoryWarning (UIApplication application) { }
	}
}
