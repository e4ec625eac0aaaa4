using System;
using System.Diagnostics;

namespace LordaRel.IOSLib
{
	public static class Dbg
	{
		// Receives the memory text (SceneVC shows it on the status line).
		public static Action<string> cb_log_memory = null;

		public static void mem_log ()
		{
			string txt = string.Format ("MEM={0:F1}MB", Process.GetCurrentProcess ().WorkingSet64 / 1024.0 / 1024.0);
			OBLADOR.Log.imsg ("{0}", txt);
			if (cb_log_memory != null)
				cb_log_memory (txt);
		}
	}
}
