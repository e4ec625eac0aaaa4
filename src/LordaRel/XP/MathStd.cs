using System;
using System.Globalization;
using OpenTK;
using LordaRel.C2D;

namespace LordaRel.XP
{
	public static class MathStd
	{
		public static double todegrees (double r) { return TorsazaExtensions.rad2deg (r); }
		public static float todegrees (float r) { return (float)TorsazaExtensions.rad2deg (r); }
		public static double toradians (double d) { return TorsazaExtensions.deg2rad (d); }

		public static double dist_pt_pt (Vector2 a, Vector2 b)
		{
			return (a - b).Length;
		}

		public static double dist_pt_pt (Vector3d a, Vector3d b)
		{
			return (a - b).Length;
		}

		// Distance between two touch points in view points (not squared: taps allow 10).
		public static double dist2_pt_pt (CCPoint a, CCPoint b)
		{
			CCPoint d = a - b;
			return Math.Sqrt ((double)d.X * d.X + (double)d.Y * d.Y);
		}

		// Distance from p to the segment a-b.
		public static double dist_pt_line (Vector3d p, Vector3d a, Vector3d b)
		{
			Vector3d ab = b - a;
			double len2 = ab.LengthSquared;
			double t = len2 == 0 ? 0 : Vector3d.Dot (p - a, ab) / len2;
			t = Math.Max (0, Math.Min (1, t));
			return (p - (a + ab * t)).Length;
		}

		// The rotation that takes unit vector v0 onto unit vector v1 (trackball).
		public static Quaterniond new_Quaterniond (Vector3 v0, Vector3 v1)
		{
			Vector3 c = Vector3.Cross (v0, v1);
			double s = Math.Sqrt ((1 + Vector3.Dot (v0, v1)) * 2);
			return new Quaterniond (c.X / s, c.Y / s, c.Z / s, s / 2);
		}

		// Map scale text for the status line: 11200000 gives "11.2M", 45000 "45k".
		public static string format_scale (float scale)
		{
			if (scale >= 1000000)
				return (scale / 1000000).ToString ("0.#", CultureInfo.InvariantCulture) + "M";
			if (scale >= 1000)
				return (scale / 1000).ToString ("0.#", CultureInfo.InvariantCulture) + "k";
			return scale.ToString ("0.#", CultureInfo.InvariantCulture);
		}
	}
}
