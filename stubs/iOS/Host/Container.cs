// Stand-in for iOS's app sandbox: the app container folder (Documents, Library, tmp, app groups) and the bundle beside the program.
using System;
using System.IO;

namespace iOSHost
{
	public static partial class Container
	{
		static string home;

		// ~/.navapp, or NAVAPP_HOME
		public static string root {
			get {
				if (home == null) {
					var env = Environment.GetEnvironmentVariable ("NAVAPP_HOME");
					home = Path.GetFullPath (!string.IsNullOrEmpty (env) ? env : Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.UserProfile), ".navapp"));
				}
				return home;
			}
		}

		public static string documents { get { return Path.Combine (root, "Documents"); } }
		public static string library { get { return Path.Combine (root, "Library"); } }
		public static string tmp { get { return Path.Combine (root, "tmp"); } }
		public static string bundle { get { return Path.Combine (AppContext.BaseDirectory, "NavApp.app"); } }

		public static string app_group (string group)
		{
			var d = Path.Combine (root, "AppGroups", group);
			Directory.CreateDirectory (d);
			return d;
		}

		// makes the folders; HOME becomes the container, so that the Personal folder ($HOME/Documents on Linux) is its Documents,
		// and ApplicationData is Documents/.config, as on iOS
		internal static void setup ()
		{
			var config = Path.Combine (documents, ".config");
			foreach (var d in new [] { documents, config, library, Path.Combine (library, "Caches"), tmp })
				Directory.CreateDirectory (d);
			Environment.SetEnvironmentVariable ("HOME", root);
			Environment.SetEnvironmentVariable ("XDG_CONFIG_HOME", config);
			Environment.SetEnvironmentVariable ("TMPDIR", tmp + "/");
		}
	}
}
