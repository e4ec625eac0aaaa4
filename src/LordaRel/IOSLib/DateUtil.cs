using System;

namespace LordaRel.IOSLib
{
	// Unix seconds shown in local time.
	public static class DateUtil
	{
		public static string time_format (long t)
		{
			return FenneRo.clib.unix_to_date (t).ToLocalTime ().ToString ("ddd HH:mm");
		}

		public static string time_format_plain (long t)
		{
			return FenneRo.clib.unix_to_date (t).ToLocalTime ().ToString ("yyyy-MM-dd HH:mm:ss");
		}

		// Start of the local clock hour that holds t.
		public static long hour_epoch (long t)
		{
			DateTime d = FenneRo.clib.unix_to_date (t).ToLocalTime ();
			return t - d.Minute * 60 - d.Second;
		}
	}
}
