using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace FenneRo.Extensions
{
	public static class stringextensions
	{
		public static List<string> string_words (this string s)
		{
			return s.Split ((char[])null, StringSplitOptions.RemoveEmptyEntries).ToList ();
		}

		public static string pathonly (this string path)
		{
			return OBLADOR.Lib.pathonly (path);
		}

		public static string fileonly (this string path)
		{
			return clib.fileonly (path);
		}

		public static byte[] tobyte (this string s)
		{
			return Encoding.UTF8.GetBytes (s);
		}

		// Unix seconds; a local (or unspecified) time is converted to UTC first.
		public static long to_unix_date (this DateTime dt)
		{
			return new DateTimeOffset (dt.ToUniversalTime ()).ToUnixTimeSeconds ();
		}

		// RFC 1123, e.g. "Sun, 06 Nov 1994 08:49:37 GMT".
		public static string ToHttpDate (this DateTime dt)
		{
			return dt.ToUniversalTime ().ToString ("r", CultureInfo.InvariantCulture);
		}
	}
}
