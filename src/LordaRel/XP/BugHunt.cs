using System;
using System.Collections.Generic;
using System.Text;

namespace LordaRel.XP
{
	// Last value recorded under each key, for the /status page.
	public static class BugHunt
	{
		static SortedDictionary<string, string> records = new SortedDictionary<string, string> ();

		public static void record (string key, string format, params object[] args)
		{
			string val = DateTime.Now.ToString ("HH:mm:ss ") + string.Format (format, args);
			lock (records)
				records [key] = val;
		}

		public static string show_record ()
		{
			var sb = new StringBuilder ();
			lock (records)
				foreach (var kv in records)
					sb.AppendFormat ("BUGHUNT: {0} = {1}\n", kv.Key, kv.Value);
			return sb.ToString ();
		}
	}
}
