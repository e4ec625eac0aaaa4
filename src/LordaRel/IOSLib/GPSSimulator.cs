/*
 * Builds a drifting test track from Navigation.location: each call steps latitude north and moves
 * longitude by a smoothed random amount.
 */
using System;

using FenneRo;

namespace LordaRel.IOSLib
{
	public class GPSSimulator
	{
		public GPSSimulator()
		{
		}

		static Random rand = new Random();
		static float last_rand = 0;

		public static LLPointD NextLocation()
		{
			LLPointD ll = Navigation.location;

			const float LAT_STEP = 0.00001f;

			ll.lat += LAT_STEP * rand.Next(2, 3);

			const float LON_STEP = 0.000001f * 5f;
			last_rand = last_rand * 0.7f + (rand.Next(0, 30) - 15) * 0.4f;
			ll.lon += LON_STEP * last_rand;

			return ll;
		}
	}
}
