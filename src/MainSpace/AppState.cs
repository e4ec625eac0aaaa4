/*
 * Handles iOS app startup and lifecycle, and holds static file paths. FinishedLaunching logs the
 * folders, loads app_state from app.json, starts logging and the animator, and builds the window
 * with a SceneVC as its root. Foreground and background events either stop or restart the stash
 * through Background. When try_background is set, they instead keep a background task alive with a
 * worker loop; that loop ends on its own, on expiry or through background_stop. App holds paths
 * derived from the bundle, the personal folder and two app-group containers, and records the main
 * thread id for is_mainthread.
 */
using System;

using OBLADOR;
using FenneRo;

namespace MainSpace
{
	[Foundation.Register ("AppDelegate")]
	public class AppDelegate : UIKit.UIApplicationDelegate
	{
		public UIKit.UIWindow window;
        /// <summary>
        /// Set in the constructor, so it refers to the most recently created delegate.
        /// </summary>
        public static AppDelegate instance;

		public LordaRel.IOSLib.Animator animator;

        //-----------------------------------
        // ios Application
        //-----------------------------------
        public app_state persisted;
		public bool     app_state_dirty;

		public bool     try_background = false;
		int ourTask;
        static bool stop_bg;

		public class app_state
		{
			public bool fullApp;

			public app_state(bool fullApp)
			{
				this.fullApp = fullApp;
			}
        }

        public AppDelegate()
        {
            instance = this;		//singleton, affects e.g. FenneRo.
		}

		//FinishedLaunching via .app or nib
        public override bool FinishedLaunching(UIKit.UIApplication app, Foundation.NSDictionary options)
		{		
			Console.WriteLine ("Built as Geo MIDA");

			log_folders ();
			// State is recovered before logging is initialised and before the scene is built.
			state_recover ();

			OBLADOR.Log.log_init (OBLADOR.XEnv.log_path ());
            OBLADOR.Perf.stat_init ();

			OBLADOR.Log.console_only = true;							//MIDA.Log calls console not file

			OBLADOR.Dispatch.try_more ();

			animator = new LordaRel.IOSLib.Animator ();
			window = new UIKit.UIWindow(UIKit.UIScreen.MainScreen.Bounds);

			FenneRo.clib.set_product ("NavApp (iOS)");
			App.record_mainthread();

			// Hierarchy of view controllers map to window hierarchy			
			LordaRel.IOSLib.Activities.init ();
			LordaRel.IOSLib.SceneVC scnVC = new LordaRel.IOSLib.SceneVC();
			window.RootViewController = scnVC;
            // setup_GL receives the window after it has its root controller and before
            // MakeKeyAndVisible.
            scnVC.setup_GL (window);

            //Create required folders (ios only)
            FenneRo.clib.create_path_if(App.data_path + "/Documents/.config/cs/");

			window.MakeKeyAndVisible ();
			OBLADOR.Perf.Capability2();

			return true;
        }

		private string state_file()
		{
            return App.data_path + "/Library/app.json";
		}

		private void state_recover()
		{
			// A missing file or a failed parse gives a default state.
			if (!System.IO.File.Exists (state_file())) {
				this.persisted = new app_state (false);
				return;
			}
			string data="";
			try {
               data = System.IO.File.ReadAllText (state_file());
				Log.imsg("SceneController: {0}", data);            
                // A file holding JSON null deserializes to null, and the ?? keeps persisted
                // non-null in that case too.
                persisted = Newtonsoft.Json.JsonConvert.DeserializeObject<app_state>(data) ?? new app_state (false);

				Log.imsg("Recover succeeded ({0})", state_file());
			} catch (Exception ex) {
				Log.imsg("Recover failed {0} ({1})", ex.ToString (), state_file());
				this.persisted = new app_state (false);
			}
		}
		public void state_persist()
		{
			try {
				// persisted is written out as JSON; any exception is only logged.
				clib.string_to_file (Newtonsoft.Json.JsonConvert.SerializeObject (persisted), state_file());
				Log.imsg("Persist succeeded ({0})", state_file());
			} catch (Exception ex) {
				Log.imsg("Persist failed {0} ({1})", ex.ToString (), state_file());
			}
		}

		//Test dummyUI because of exception from opengl for initial GLKView (but we know .onActivate is crucial)
		bool dummyUI()
		{
			window = new UIKit.UIWindow(UIKit.UIScreen.MainScreen.Bounds);

			LordaRel.IOSLib.EAGLViewController eaglVC = new LordaRel.IOSLib.EAGLViewController();
			window.RootViewController = eaglVC;
			window.MakeKeyAndVisible ();
			return true;
		}

		//System events: EnterForeground, ResignActivation, Activated; WillBecomeActive, WillTerminate, DidEnterBackground, WillEnterForeground;
		//----------------------------------------------------------------------------------------------------------------------------

		//WillEnterForeground       : enter after BG or CF ** then if was previously active also receives > OnActivated
		public override void WillEnterForeground (UIKit.UIApplication application)
		{
			FenneRo.clib.imsg("WillEnterForeground (begin)");
			// Window alpha returns to 1 after DidEnterBackground dimmed it to 0.7.
			this.window.Alpha = 1;

            LordaRel.IOSLib.SceneController.centerNextValidPosition = true;

			if (try_background) {
				background_stop (application);
			} else {
				LordaRel.IOSLib.Background.stash_restart_async ();
			}
			FenneRo.clib.imsg("WillEnterForeground (end)");
		}

		public override void OnActivated (UIKit.UIApplication application)
		{
			OBLADOR.Log.imsg ("OnActivated (begin)");
			OBLADOR.Log.imsg ("OnActivated (end)");
		}
		public override void OnResignActivation (UIKit.UIApplication application)
		{
			OBLADOR.Log.imsg ("OnResignActivation (begin)");
			OBLADOR.Log.imsg ("OnResignActivation (end)");
		}

		//enter BG, never to WillEnterForeground
		//  iPad      goes to MCT.Terminate BUT never to WillEnterForeground
		//  Surface2  goes to Quit, which goes to MCT.Terminate BUT never to WillEnterForeground
		public override void DidEnterBackground (UIKit.UIApplication application)
		{
			FenneRo.clib.imsg("DidEnterBackground (begin)");
			this.window.Alpha = 0.7f;

			if (try_background) {
				background_run (application);
			} else {
				LordaRel.IOSLib.Background.stash_stop ();
			}
			FenneRo.clib.imsg("DidEnterBackground (end)");
		}

		void background_run(UIKit.UIApplication application)
		{
			stop_bg = false;
			// The expiration handler ends the task with closing set, so the stash is stopped when
			// background time runs out.
			ourTask = (int) application.BeginBackgroundTask (() => {  
				background_done(application, true, 1);
			});
			// BeginInvoke runs the loop off the main thread. The loop checks every 500 ms and
			// leaves when stop_bg is set, with closing false, or once more than 150 clib.time
			// units have passed since beg, with closing true.
			new Action (() => {
				int beg = clib.time ();
				int end_grace=0, q=0;
				bool closing = false;

				while (true) {
					System.Threading.Thread.Sleep (500);
					q++;
					int now = clib.time ();
					Log.imsg ("BG " + (now - beg));

					if (stop_bg) {
						Log.imsg ("background_run ending");	
						break;
					}

					if (end_grace > 0) {
						if (now > end_grace) {
							closing=true;
							Log.imsg ("background_run timeouting");	
							break;
						}
					} else if (now - beg > 150) {
						end_grace = clib.time () + 10;
						closing = true;
						Log.imsg ("background_run end of 3min sync grace period");	
						break;
					} else {
						Log.imsg ("background_run Still busy");										
					}
				}
				Log.imsg ("Self close of background_run");
				// background_done is sent back to the main thread, where it ends the background
				// task and may stop the stash.
				application.BeginInvokeOnMainThread (() => background_done(application, closing, 2));
			})
			.BeginInvoke (null, null);
		}

		void background_done(UIKit.UIApplication application, bool closing, int from)
		{
			Log.imsg ("background_run done from {0}", from);
			if (closing) {
				Log.imsg ("Stopping Stash");
				LordaRel.IOSLib.Background.stash_stop ();
				Log.imsg ("Stopped Stash");
			} else {
				Log.imsg ("Leaving Stash running");
			}
			application.EndBackgroundTask ((nint)ourTask);
			ourTask = 0;
			// Setting stop_bg lets the worker loop exit at its next 500 ms check when this call
			// came from the expiration handler.
			stop_bg = true;
		}

		//Termination will just kill app, 5-10 seconds after 'quit' from background (WillEnterForeground)
		void background_stop(UIKit.UIApplication application)
		{
			// ourTask is 0 when no background task is held, so there is nothing to end.
			if (ourTask == 0)
				return;
			Log.imsg ("background_run stop");	
			application.EndBackgroundTask ((nint)ourTask);
			ourTask = 0;
			stop_bg = true;
		}

		public static void log_folders()
		{
            // In the simulator every path is printed relative to the part of app_path before
            // "/data/Containers/", and data_path and tilesetstash_path are cut at that same index.
            // For example, "/X/data/Containers/Bundle/a.app" prints BASE "/X" and APP
            // "{BASE}/data/Containers/Bundle/a.app".
            if (App.app_path.Contains ("Simulator")) {         
                int ix = App.app_path.IndexOf ("/data/Containers/");
                Console.WriteLine ("BASE:     {0}", App.app_path.Substring(0, ix));
                Console.WriteLine (" ");
                Console.WriteLine ("APP:      {0}", "{BASE}" + App.app_path.Substring(ix));
                Console.WriteLine ("APPDATA:  {0}", "{BASE}" + App.data_path.Substring(ix));
                Console.WriteLine ("TILESETS: {0}", "{BASE}" + App.tilesetstash_path.Substring (ix));
                Console.WriteLine (" ");
            } else {
                Console.WriteLine ("APP:      {0}", App.app_path);
                Console.WriteLine ("APPDATA:  {0}", App.data_path);
                Console.WriteLine ("TILESETS: {0}", App.tilesetstash_path);
                Console.WriteLine (" ");
            }
        }
    }

    public class App
    {
		public static string app_path =		Foundation.NSBundle.MainBundle.BundlePath;
		/// <summary>
		/// The parent of the Personal folder, as given by Lib.pathonly; the state, chart and stash
		/// paths all build on it.
		/// </summary>
		public static string data_path =	OBLADOR.Lib.pathonly(Environment.GetFolderPath (Environment.SpecialFolder.Personal));

		public static string tilesetstash_path =Foundation.NSFileManager.DefaultManager.GetContainerUrl ("group.nz.co.lordarel.tilesetstash").Path;
		public static string navstash_path =	Foundation.NSFileManager.DefaultManager.GetContainerUrl ("group.nz.co.lordarel.navstash").Path;

		public static string iosdocs_path =		Foundation.NSFileManager.DefaultManager.GetUrls (
            Foundation.NSSearchPathDirectory.DocumentDirectory, Foundation.NSSearchPathDomain.User)[0].Path;

		public static string resource_path =	Foundation.NSBundle.MainBundle.ResourcePath;

        public static string stash_root = data_path + "/Documents";       

		static int main_tid;

		public App()
		{
		}
		public static string resource(string fname)
		{
			return resource_path + "/" + fname;
		}

		public static string chartfile(string region, string filename)
		{
			return data_path + "/Library/chart_source/" + region + "/" + filename;
		}

		public static string chartfile_404(string region, string filename)
		{
			// region takes no part in this path, so all 404 files share one folder.
			return data_path + "/Library/chart_404/" + filename;
		}

		public static void setup_folders()
		{
		}

		public static string chart_path2(string fname)
		{
			return data_path + "/Library/chart_cache/" + fname;
		}

		public static void record_mainthread()
		{
			// Must run on the main thread before is_mainthread is used; until then main_tid is 0,
			// which no managed thread id equals.
			main_tid = System.Threading.Thread.CurrentThread.ManagedThreadId;
		}
		public static bool is_mainthread()
		{
			return main_tid == System.Threading.Thread.CurrentThread.ManagedThreadId;
		}
    }
}
