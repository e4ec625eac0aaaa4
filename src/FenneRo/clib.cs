using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace FenneRo
{
	public static class clib
	{
		static string work_root = ".";
		static string log_root = ".";
		static string tmp_root = ".";
		static bool log_ready = false;
		static bool debug = false;
		static bool exit_flag = false;
		static string product = typeof (clib).Assembly.GetName ().Name;
		static Dictionary<string, StreamWriter> logs = new Dictionary<string, StreamWriter> ();

		//-----------------------------------
		// logging: imsg.log, web.log, cs.log under the log root
		//-----------------------------------
		public static void set_work (string dir) { work_root = dir; }
		public static void set_log (string dir) { log_root = dir; log_idle (); }
		public static void set_tmp (string dir) { tmp_root = dir; }

		public static string work (string rel)
		{
			return Path.GetFullPath (work_root + "/" + rel);
		}

		public static string log_file (string name)
		{
			return log_root + "/" + name;
		}

		public static string imsg_fname ()
		{
			return log_file ("imsg.log");
		}

		public static void init_log_files ()
		{
			lock (logs) {
				Directory.CreateDirectory (log_root);
				log_ready = true;
			}
		}

		// With debug set, lines go to the console as well.
		public static void set_debug (bool on)
		{
			debug = on;
		}

		// Closes the log files; the next line opens them again.
		public static void log_idle ()
		{
			lock (logs) {
				foreach (var w in logs.Values)
					w.Dispose ();
				logs.Clear ();
			}
		}

		static void logto (string name, string format, object[] args)
		{
			string msg = args.Length == 0 ? format : string.Format (format, args);
			if (!log_ready) {
				OBLADOR.Log.imsg ("{0}", msg);
				return;
			}
			string line = DateTime.Now.ToString ("HH:mm:ss.fff ") + msg;
			lock (logs) {
				StreamWriter w;
				if (!logs.TryGetValue (name, out w)) {
					w = new StreamWriter (new FileStream (log_file (name), FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
					w.AutoFlush = true;
					logs.Add (name, w);
				}
				w.WriteLine (line);
			}
			if (debug)
				Console.WriteLine (line);
		}

		public static void imsg (string format, params object[] args) { logto ("imsg.log", format, args); }
		public static void webmsg (string format, params object[] args) { logto ("web.log", format, args); }
		public static void csmsg (string format, params object[] args) { logto ("cs.log", format, args); }

		// Last n characters of a file ("" when there is none).
		public static string tail (string path, int n)
		{
			if (!File.Exists (path))
				return "";
			using (var fs = new FileStream (path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
				long len = Math.Min (n, fs.Length);
				fs.Seek (-len, SeekOrigin.End);
				var buf = new byte[len];
				int got = 0;
				while (got < len)
					got += fs.Read (buf, got, (int)len - got);
				return Encoding.UTF8.GetString (buf);
			}
		}

		public static bool is_exit ()
		{
			return exit_flag;
		}

		//-----------------------------------
		// numbers: the leading integer, as C's atoi ("204 put worked" gives 204, "8.1" gives 8)
		//-----------------------------------
		public static long atol (string s)
		{
			int i = 0;
			while (i < s.Length && char.IsWhiteSpace (s [i]))
				i++;
			bool neg = false;
			if (i < s.Length && (s [i] == '-' || s [i] == '+'))
				neg = s [i++] == '-';
			long v = 0;
			for (; i < s.Length && s [i] >= '0' && s [i] <= '9'; i++)
				v = v * 10 + (s [i] - '0');
			return neg ? -v : v;
		}

		public static int atoi (string s)
		{
			return (int)atol (s);
		}

		public static string format_mb (ulong bytes)
		{
			return string.Format (CultureInfo.InvariantCulture, "{0:0.0}MB", bytes / (1000.0 * 1000));
		}

		public static string format_num (int n)
		{
			return n.ToString ("#,0", CultureInfo.InvariantCulture);
		}

		//-----------------------------------
		// times: Unix seconds
		//-----------------------------------
		public static int time ()
		{
			return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds ();
		}

		public static double mtime ()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds () / 1000.0;
		}

		public static DateTime unix_to_date (long t)
		{
			return DateTimeOffset.FromUnixTimeSeconds (t).UtcDateTime;
		}

		//-----------------------------------
		// paths and files
		//-----------------------------------
		public static string fileonly (string path)
		{
			return path.Substring (path.LastIndexOf ('/') + 1);
		}

		public static string name_only (string path)
		{
			return Path.GetFileNameWithoutExtension (fileonly (path));
		}

		// Creates the folders up to the last '/': "a/b/" makes a/b, "a/b/c.kap" makes a/b.
		public static void create_path_if (string path)
		{
			int ix = path.LastIndexOf ('/');
			if (ix > 0)
				Directory.CreateDirectory (path.Substring (0, ix));
		}

		public static void createpath (string filepath)
		{
			create_path_if (filepath);
		}

		public static void touch (string path)
		{
			createpath (path);
			if (File.Exists (path))
				File.SetLastWriteTimeUtc (path, DateTime.UtcNow);
			else
				File.WriteAllBytes (path, new byte[0]);
		}

		public static long file_size (string path)
		{
			return File.Exists (path) ? new FileInfo (path).Length : 0;
		}

		public static void string_to_file (string text, string path)
		{
			File.WriteAllText (path, text);
		}

		//-----------------------------------
		// product name and version
		//-----------------------------------
		public static void set_product (string name)
		{
			product = name;
		}

		public static string Product_Name ()
		{
			return product;
		}

		public static string Version ()
		{
			var v = typeof (clib).Assembly.GetName ().Version;
			return v.Major + "." + v.Minor;
		}

		public static string Build ()
		{
			return typeof (clib).Assembly.GetName ().Version.Build.ToString ();
		}
	}
}
