using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using FenneRo;

namespace LordaRel.IOSLib
{
	// The track file: one TrackPoint a line, as JSON, appended as the points come.
	public static class TrackLoader
	{
		public static List<TrackPoint> restore_new (int source, string fname, TRACKLOAD type)
		{
			List<TrackPoint> pts = new List<TrackPoint> ();
			if (!File.Exists (fname))
				return pts;
			foreach (string line in File.ReadLines (fname)) {
				if (line.Trim ().Length == 0)
					continue;
				try {
					TrackPoint pt = JsonConvert.DeserializeObject<TrackPoint> (line);
					if (pt != null)
						pts.Add (pt);
				} catch (JsonException) {
					// a line cut short when the app was stopped while writing
				}
			}
			// N_TAIL keeps the points that can be shown, DATE_TAIL those of the last day.
			if (type == TRACKLOAD.N_TAIL && pts.Count > TrackController.MaxDisplayPoints)
				pts.RemoveRange (0, pts.Count - TrackController.MaxDisplayPoints);
			if (type == TRACKLOAD.DATE_TAIL)
				pts.RemoveAll (pt => pt.timestamp2 < clib.time () - 24 * 3600);
			return pts;
		}

		public static void append (string fname, List<TrackPoint> pts)
		{
			File.AppendAllLines (fname, pts.Select (pt => JsonConvert.SerializeObject (pt)));
		}
	}
}
