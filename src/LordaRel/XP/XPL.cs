/*
 * Returns the current device's name and opens a StreamReader on a given file path.
 */
using System.IO;
using UIKit;

namespace LordaRel.XP
{
	public class XPL
	{
		public XPL ()
		{
		}

		public static string DeviceName()
		{
			return UIDevice.CurrentDevice.Name;
		}

		public static StreamReader ResourceReader(string fname)
		{
            return new StreamReader(fname);
		}

	}
}
