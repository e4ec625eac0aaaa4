using System;

namespace LordaRel.XP.Dbg
{
	// A stopwatch that is running from the moment it is made.
	public class StopWatch : System.Diagnostics.Stopwatch
	{
		public StopWatch ()
		{
			Start ();
		}

		public void consoleLog (string format, params object[] args)
		{
			Console.WriteLine (format, args);
		}
	}
}
