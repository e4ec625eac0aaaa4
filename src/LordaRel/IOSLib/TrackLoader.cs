/*
 * TrackPoint holds one serializable position fix with its accuracy and two timestamps. TrackModel
 * loads a list of points from track.dat through TrackLoader.restore_new and keeps it bounded by
 * capacity, dropping the oldest point when an append fills it. It also finds the stored point
 * nearest a location and returns the newest point.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using FenneRo;
using OBLADOR;

namespace LordaRel.IOSLib
{
	[Serializable]
	public class TrackPoint
	{
		public double lat;
		public double lon;
		public float acc;
		public DateTime timestamp;
		/** Time when point was acquired.
		 * */
		public long  timestamp2;
		
		public bool showmark;
		public bool draw_active;
		public bool draw_line;
		
		public TrackPoint()
		{}

		public TrackPoint (double lat, double lon, float acc, DateTime timestamp, long timestamp2)
		{
			this.lat = lat;
			this.lon = lon;
			this.timestamp = timestamp;
			this.timestamp2 = timestamp2;
			this.acc = acc;
			showmark = false;
		}
		/// <summary>
		/// Because this is declared with new, it only applies when called through a TrackPoint
		/// reference; a call through object uses the default ToString.
		/// </summary>
		public new string ToString ()
		{
			string s = lat.ToString () + "," + lon.ToString () + " +/-" +acc.ToString () + " " + timestamp.ToString () + " plain=" + clib.unix_to_date (timestamp2).ToLocalTime();
			return s;
		}
		/// <summary>
		/// Latitude is clamped, and longitude is wrapped once: 190 becomes -170, but 540 only
		/// becomes 180.
		/// </summary>
		public void normalise()
		{
			if (lat < -90)
				lat = -90;
			if (lat > 90)
				lat = 90;
			if (lon > 180)
				lon -= 360;
			if (lon < -180)
				lon += 360;
		}
		
		public LLPointD asLLPoint()
		{
			return new LLPointD (lat, lon);
		}
	}


	public class TrackModel
	{
		public List<TrackPoint> pt_list = new List<TrackPoint>();
		public string fname;
		public TRACKLOAD type;
		public int capacity;

		public TrackModel (int load_source, TRACKLOAD load_type, int capacity)
		{
			type = load_type;
			this.capacity = capacity;
			// The directory is created first, so the path in fname exists before the restore uses
			// it.
			string path = MainSpace.App.navstash_path + "/Library/NavStash/";
			if (!Directory.Exists (path)) {
				Directory.CreateDirectory (path);
			}
			fname = path + "track.dat";
			dt_restore (load_source);
		}
		
		public bool has_space ()
		{
			return pt_list.Count < capacity;
		}

		public void dt_restore (int source)
		{
			pt_list = TrackLoader.restore_new (source, fname, type);
		}

		/// <summary>
		/// The point is added before checking space. With capacity 3 and 2 stored points, adding
		/// makes 3, 3 &lt; 3 fails, and the oldest is removed, leaving 2. removed reports that a
		/// point was dropped.
		/// </summary>
		public void trackmodel_append (TrackPoint pt, out bool removed)
		{
			removed = false;
			pt_list.Add (pt);
			if (has_space ()) {
				return;
			}
			pt_list.RemoveAt (0);
			removed = true;
		}

		/// <summary>
		/// Same rule applied to each point in turn. removed is true if any point was dropped.
		/// </summary>
		public void trackmodel_append (List<TrackPoint> pts, out bool removed)
		{
			removed = false;
			foreach (TrackPoint pt in pts) {
				pt_list.Add (pt);
				if (has_space ()) {
					continue;
				}
				pt_list.RemoveAt (0);
				removed = true;
			}
		}

		/// <summary>
		/// Distance is taken in raw degrees, with no scaling of longitude. A tie keeps the earlier
		/// point, and an empty list gives null.
		/// </summary>
		public TrackPoint nearest (LLPointD pt)
		{
			TrackPoint nearest = null;
			float dist = -1;
			lock (pt_list) {
				foreach (TrackPoint stp in pt_list) {
					double dx = stp.lat - pt.lat;
					double dy = stp.lon - pt.lon;
					float d = (float)Math.Sqrt (dx * dx + dy * dy);
					if (dist == -1 || d < dist) {
						dist = d;
						nearest = stp;
					}
				}
			}
			return nearest;
		}
		
		public TrackPoint last_point ()
		{
			// Returns null when the list is null or empty.
			if (pt_list == null || pt_list.Count < 1) {
				return null;
			}
			return pt_list [pt_list.Count - 1];
		}
	}

}
