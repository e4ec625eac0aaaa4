/*
 * Replays recorded positions from the text log pos_all_good.log, which is read into memory once on
 * first use. Each NextLocation call advances a static row cursor kept within rows 690–920 and
 * parses that line's lat= and lon= tokens into signed decimal degrees.
 */
using System;
using System.IO;

using FenneRo;
using OBLADOR;

namespace LordaRel.IOSLib
{
	public class GPSPlayer
	{
		public GPSPlayer()
		{
		}

		static string[] lines;
		static int row = 0;

		public static void loadLines()
		{
			if (lines != null)
				return;

			lines = File.ReadAllLines("pos_all_good.log");
		}

		static Random rand = new Random();
		static float last_rand = 0;

		public static float parseLL(string txt, string neg)
		{
			float r = 0;
			string v = txt.Substring(0, txt.Length-1);
			string[] vv = v.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			int f1 = Int32.Parse(vv[0]);
			int f2 = Int32.Parse(vv[1]);
			// The token is ddmm.ffff followed by a hemisphere letter. For "3556.1234S": 3556/100 =
			// 35, then 56/60 = 0.9333, then 1234/600000 = 0.0021, which gives 35.9354, negated for
			// S.
			r = f1/100 + f1%100/60f + f2/600000f;

			if (txt.EndsWith("S") || txt.EndsWith("W"))
				r *= -1;
			return r;
		}

		public static LLPointD parseLog(string row)
		{
			LLPointD ll = new LLPointD();

			var parts = row.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			foreach (var p in parts){
				if (p.StartsWith("lat="))
					ll.lat = parseLL(p.Substring(4), "S");
				else if (p.StartsWith("lon="))
					ll.lon = parseLL(p.Substring(4), "W");
			}

			return ll;
		}

		public static LLPointD NextLocation()
		{
			int offset_start = 690;
			int offset_end = 920;

			loadLines();

			// The cursor starts at 0, so the first call lands on 690. After 920 it wraps back to
			// 690.
			row++;
			if (row >= lines.Length)
				row = 0;
			if (row < offset_start)
				row = offset_start;
			if (row > offset_end)
				row = offset_start;

			Log.imsg("GPS: ROW={0}", row);
			return parseLog(lines[row]);
		}

	}
}
