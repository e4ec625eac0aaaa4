using System;

namespace LordaRel.XP
{
	// Web Mercator latitudes. "Mercator latitude" here is the Mercator y scaled so that the
	// limit max (TiledEarth.MERC_MAX) maps to max itself: rows of tiles are even steps of it.
	public static class MathGeo
	{
		// Mercator y of a latitude in degrees, in radians (pi at about 85.05 degrees).
		public static double lat_to_merc (double lat)
		{
			return Math.Log (Math.Tan (Math.PI / 4 + MathStd.toradians (lat) / 2));
		}

		public static double lat_equid_to_mercator (double lat, float max)
		{
			lat = Math.Max (-max, Math.Min (lat, max));
			return lat_to_merc (lat) / lat_to_merc (max) * max;
		}

		public static double lat_mercator_to_equid (double mlat, float max)
		{
			mlat = Math.Max (-max, Math.Min (mlat, max));
			return MathStd.todegrees (Math.Atan (Math.Sinh (mlat / max * lat_to_merc (max))));
		}
	}
}
