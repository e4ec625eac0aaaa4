using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using iOSHost;
using LordaRel.IOSLib;
using SkiaSharp;
using Xunit;

// The program keeps its state in statics (logs, folders, the server), so test classes take turns.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace NavApp.Tests
{
	// The program as iOS starts it (Application.Main's AppDelegate, through the stand-in host), once
	// for all the tests, in a new app container; its outside hosts are the stand-in in stubs/servers.
	public class RunningApp
	{
		public static string data;

		public RunningApp ()
		{
			if (Environment.GetEnvironmentVariable ("NAVAPP_HOME") == null) {
				string home = Path.Combine (Path.GetTempPath (), "navapp-" + Guid.NewGuid ().ToString ("N"));
				Environment.SetEnvironmentVariable ("NAVAPP_HOME", home);
				// the app mode's file cut short, as a write that did not finish leaves it
				Directory.CreateDirectory (home + "/Library");
				File.WriteAllText (home + "/Library/app.json", "{\"fullApp\": tr");
			}
			Host.Start ();
			data = MainSpace.App.data_path;
			until (() => Background.instance != null && Background.instance.init_done, "the background worker's init");
			until (() => Background.stash_server != null && answers (LordaRel.CS.Server.port), "the web server");
		}

		static bool answers (int port)
		{
			try {
				using (new TcpClient ("127.0.0.1", port))
					return true;
			} catch (SocketException) {
				return false;
			}
		}

		public static void until (Func<bool> ready, string what, int seconds = 60)
		{
			var sw = Stopwatch.StartNew ();
			while (!ready ()) {
				Assert.True (sw.Elapsed.TotalSeconds < seconds, "timed out waiting for " + what);
				Thread.Sleep (100);
			}
		}

		// the last frame the GL view presented
		public static SKBitmap shot ()
		{
			string file = Path.Combine (data, "tmp", "shot.png");
			Host.Command ("shot " + file);
			return SKBitmap.Decode (file);
		}
	}

	[CollectionDefinition ("app")]
	public class AppCollection : ICollectionFixture<RunningApp>
	{
	}
}
