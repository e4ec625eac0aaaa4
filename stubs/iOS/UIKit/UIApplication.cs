// Stand-in for UIKit's UIApplication (iOS): the host that starts the program (Main), its state, windows and background tasks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Foundation;
using iOSHost;

namespace UIKit
{
	public enum UIStatusBarStyle : long { Default, LightContent, BlackOpaque = 2 }
	enum UIApplicationState { Active, Inactive, Background }

	public partial class UIApplication : UIResponder
	{
		static UIApplication shared;
		readonly List<UIWindow> windows = new List<UIWindow> ();
		readonly Dictionary<nint, Action> tasks = new Dictionary<nint, Action> ();
		nint next_task;
		internal UIWindow host_key_window;

		public static UIApplication SharedApplication { get { return shared ?? (shared = new UIApplication ()); } }

		public UIApplicationDelegate Delegate { get; set; }
		internal UIApplicationState ApplicationState { get; private set; } = UIApplicationState.Inactive;
		public bool IdleTimerDisabled { get; set; }
		public UIStatusBarStyle StatusBarStyle { get; set; }
		public void SetStatusBarStyle (UIStatusBarStyle style, bool animated) { StatusBarStyle = style; }

		public UIWindow KeyWindow { get { return host_key_window; } }
		public UIWindow[] Windows { get { return windows.ToArray (); } }
		internal void host_add_window (UIWindow w) { windows.Add (w); }

		// background tasks: the expiration handler runs if the task is still open when background time is over
		public const double host_background_seconds = 180;

		public nint BeginBackgroundTask (Action expirationHandler)
		{
			var id = ++next_task;
			tasks [id] = expirationHandler;
			if (ApplicationState == UIApplicationState.Background)
				host_expire_later (id);
			return id;
		}

		public void EndBackgroundTask (nint taskId) { tasks.Remove (taskId); }

		void host_expire_later (nint id)
		{
			NSTimer.CreateScheduledTimer (host_background_seconds, t => {
				if (ApplicationState == UIApplicationState.Background && tasks.TryGetValue (id, out var h))
					h?.Invoke ();
			});
		}

		// `background` and `foreground` of the host's input
		internal void host_background ()
		{
			if (ApplicationState == UIApplicationState.Background)
				return;
			Delegate?.OnResignActivation (this);
			ApplicationState = UIApplicationState.Background;
			Delegate?.DidEnterBackground (this);
			foreach (var id in tasks.Keys.ToArray ())
				host_expire_later (id);
		}

		internal void host_foreground ()
		{
			if (ApplicationState != UIApplicationState.Background)
				return;
			ApplicationState = UIApplicationState.Inactive;
			Delegate?.WillEnterForeground (this);
			ApplicationState = UIApplicationState.Active;
			Delegate?.OnActivated (this);
		}

		// set by the in-process host: no reading of standard input, and the process is not ended on quit
		internal static bool host_in_process;
		internal static Action host_launched;

		// starts the program: the app container, the delegate registered under delegateName, then the main loop until quit
		public static void Main (string[] args, string principalClassName, string delegateClassName)
		{
			MainLoop.attach (Thread.CurrentThread);
			Container.setup ();
			var type = host_find_class (delegateClassName);
			if (type == null)
				throw new InvalidOperationException ("No class is registered as " + delegateClassName);
			var app = SharedApplication;
			app.Delegate = (UIApplicationDelegate)Activator.CreateInstance (type);
			app.Delegate.FinishedLaunching (app, null);
			app.ApplicationState = UIApplicationState.Active;
			app.Delegate.OnActivated (app);
			host_launched?.Invoke ();
			if (!host_in_process)
				Host.read_input (Console.In, Console.Out);
			MainLoop.run ();
			app.Delegate.WillTerminate (app);
			if (!host_in_process) {
				Console.Out.Flush ();
				Environment.Exit (0);
			}
		}

		// the class registered under name ([Register] or the class name), in the loaded assemblies and those they reference
		internal static Type host_find_class (string name)
		{
			var seen = new HashSet<string> ();
			var todo = new Queue<Assembly> (AppDomain.CurrentDomain.GetAssemblies ());
			var entry = Assembly.GetEntryAssembly ();
			if (entry != null)
				todo.Enqueue (entry);
			Type by_name = null;
			while (todo.Count > 0) {
				var asm = todo.Dequeue ();
				if (!seen.Add (asm.FullName))
					continue;
				Type[] types;
				try {
					types = asm.GetTypes ();
				} catch (ReflectionTypeLoadException e) {
					types = e.Types.Where (t => t != null).ToArray ();
				}
				foreach (var t in types) {
					var reg = t.GetCustomAttribute<RegisterAttribute> (false);
					if (reg != null && reg.Name == name)
						return t;
					if (by_name == null && reg == null && t.Name == name && typeof (NSObject).IsAssignableFrom (t))
						by_name = t;
				}
				foreach (var r in asm.GetReferencedAssemblies ()) {
					if (seen.Contains (r.FullName) || r.Name.StartsWith ("System") || r.Name.StartsWith ("Microsoft") || r.Name == "netstandard" || r.Name == "mscorlib")
						continue;
					try {
						todo.Enqueue (Assembly.Load (r));
					} catch (Exception) {
					}
				}
			}
			return by_name;
		}
	}
}
