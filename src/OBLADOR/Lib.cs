using System;

namespace OBLADOR
{
	public static class Lib
	{
		// Parent folder, without the trailing '/': "/a/b/c" and "/a/b/c/" give "/a/b" and "/a/b/c".
		public static string pathonly (string path)
		{
			int ix = path.LastIndexOf ('/');
			return ix < 0 ? "" : path.Substring (0, ix);
		}

		public static string fileonly (string path)
		{
			return FenneRo.clib.fileonly (path);
		}

		public static int time ()
		{
			return FenneRo.clib.time ();
		}
	}
}
