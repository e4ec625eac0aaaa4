using System;
using System.IO;

namespace OBLADOR
{
	public static class Log
	{
		public static bool console_only = false;

		static string fname = null;
		static StreamWriter wr = null;
		static object sync = new object ();

		// Opens imsg.log in dir; lines stay buffered until flush.
		public static void log_init (string dir)
		{
			lock (sync) {
				Directory.CreateDirectory (dir);
				fname = dir + "/imsg.log";
				wr = new StreamWriter (new FileStream (fname, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
			}
		}

		public static void imsg (string format, params object[] args)
		{
			string msg = args.Length == 0 ? format : string.Format (format, args);
			string line = DateTime.Now.ToString ("HH:mm:ss.fff ") + msg;
			lock (sync) {
				if (console_only || wr == null)
					Console.WriteLine (line);
				else
					wr.WriteLine (line);
			}
		}

		public static void flush ()
		{
			lock (sync) {
				if (wr != null)
					wr.Flush ();
			}
		}

		public static string log_path ()
		{
			return fname;
		}

		public static byte[] read_all ()
		{
			flush ();
			if (fname == null || !File.Exists (fname))
				return new byte[0];
			using (var fs = new FileStream (fname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
				var buf = new byte[fs.Length];
				int n = 0;
				while (n < buf.Length)
					n += fs.Read (buf, n, buf.Length - n);
				return buf;
			}
		}
	}
}
