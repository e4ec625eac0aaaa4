using System;

namespace LordaRel.IOSLib
{
	/// <summary>
	/// Interpolation and timing maths of the POP port.
	/// </summary>
	public static class POPMath
	{
		public static void interpolate_vector (int count, ref float[] dst, ref float[] from, ref float[] to, float p)
		{
			for (int i = 0; i < count; i++)
				dst [i] = from [i] + p * (to [i] - from [i]);
		}

		public static bool _EQLF_ (double x, double y, double eps)
		{
			return Math.Abs (x - y) < eps;
		}

		/// <summary>
		/// Solve precision for an animation of duration seconds: a thousandth of a second, as a
		/// fraction of the duration.
		/// </summary>
		public static double SOLVE_EPS (double duration)
		{
			return 1.0 / (1000.0 * duration);
		}

		/// <summary>
		/// The timing curve is the cubic Bezier from (0,0) to (1,1) with control points
		/// (vec[0],vec[1]) and (vec[2],vec[3]). Finds the curve parameter whose x is t (Newton steps,
		/// then bisection when they do not settle) and returns the curve's y there; t is taken
		/// within 0..1.
		/// </summary>
		public static double timing_function_solve (double[] vec, double t, double eps)
		{
			t = Math.Max (0, Math.Min (1, t));
			double cx = 3 * vec [0], bx = 3 * (vec [2] - vec [0]) - cx, ax = 1 - cx - bx;
			double cy = 3 * vec [1], by = 3 * (vec [3] - vec [1]) - cy, ay = 1 - cy - by;
			Func<double, double> x_at = s => ((ax * s + bx) * s + cx) * s;
			Func<double, double> dx_at = s => (3 * ax * s + 2 * bx) * s + cx;

			double u = t;
			bool found = false;
			for (int i = 0; i < 8; i++) {
				double err = x_at (u) - t;
				if (Math.Abs (err) < eps) {
					found = true;
					break;
				}
				double d = dx_at (u);
				if (Math.Abs (d) < 1e-6)
					break;
				u -= err / d;
			}
			if (!found) {
				// x rises from 0 to 1 over the curve, so halve the interval that holds t.
				double lo = 0, hi = 1;
				u = t;
				while (lo < hi) {
					double x = x_at (u);
					if (Math.Abs (x - t) < eps)
						break;
					if (t > x)
						lo = u;
					else
						hi = u;
					double next = (lo + hi) / 2;
					if (next == u)
						break;
					u = next;
				}
			}
			return ((ay * u + by) * u + cy) * u;
		}
	}
}
