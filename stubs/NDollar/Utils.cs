// Stand-in for the $N multistroke recogniser's geometry (Recognizer.NDollar): resampling, rotation, scaling and distances.
using System;
using System.Collections.Generic;

namespace Recognizer.NDollar
{
	static partial class Utils
	{
		const int N = 96;
		const double SIZE = 250;
		const double DIM_THRESHOLD = 0.25;
		const int START_INDEX = N / 8;
		internal const double START_ANGLE = 30 * Math.PI / 180;
		const double ANGLE_RANGE = 45 * Math.PI / 180;
		const double ANGLE_PRECISION = 2 * Math.PI / 180;
		static readonly double PHI = 0.5 * (Math.Sqrt(5) - 1);
		internal static readonly double HALF_DIAGONAL = 0.5 * Math.Sqrt(2 * SIZE * SIZE);

		// Resample to N points, rotate the indicative angle to 0, scale, move the centroid to the origin.
		internal static List<PointR> normalize(List<PointR> points)
		{
			var pts = resample(points, N);
			var c = centroid(pts);
			pts = rotate_by(pts, -Math.Atan2(c.Y - pts[0].Y, c.X - pts[0].X));
			pts = scale_dim_to(pts);
			c = centroid(pts);
			var result = new List<PointR>(pts.Count);
			foreach (var p in pts)
				result.Add(new PointR(p.X - c.X, p.Y - c.Y, p.T));
			return result;
		}

		static List<PointR> resample(List<PointR> points, int n)
		{
			double length = 0;
			for (int i = 1; i < points.Count; i++)
				length += distance(points[i - 1], points[i]);
			var result = new List<PointR> { points[0] };
			double interval = length / (n - 1), d = 0;
			var src = new List<PointR>(points);
			for (int i = 1; i < src.Count && interval > 0; i++) {
				double step = distance(src[i - 1], src[i]);
				if (d + step >= interval) {
					double f = (interval - d) / step;
					var q = new PointR(src[i - 1].X + f * (src[i].X - src[i - 1].X), src[i - 1].Y + f * (src[i].Y - src[i - 1].Y),
						(int)(src[i - 1].T + f * (src[i].T - src[i - 1].T)));
					result.Add(q);
					src.Insert(i, q);
					d = 0;
				} else {
					d += step;
				}
			}
			// Rounding can leave the last point out.
			while (result.Count < n)
				result.Add(points[points.Count - 1]);
			if (result.Count > n)
				result.RemoveRange(n, result.Count - n);
			return result;
		}

		static List<PointR> rotate_by(List<PointR> pts, double radians)
		{
			var c = centroid(pts);
			double cos = Math.Cos(radians), sin = Math.Sin(radians);
			var result = new List<PointR>(pts.Count);
			foreach (var p in pts) {
				double dx = p.X - c.X, dy = p.Y - c.Y;
				result.Add(new PointR(dx * cos - dy * sin + c.X, dx * sin + dy * cos + c.Y, p.T));
			}
			return result;
		}

		// A narrow (1D) gesture keeps its proportions; others are stretched to the square.
		static List<PointR> scale_dim_to(List<PointR> pts)
		{
			double minx = double.MaxValue, miny = double.MaxValue, maxx = double.MinValue, maxy = double.MinValue;
			foreach (var p in pts) {
				minx = Math.Min(minx, p.X);
				miny = Math.Min(miny, p.Y);
				maxx = Math.Max(maxx, p.X);
				maxy = Math.Max(maxy, p.Y);
			}
			double w = maxx - minx, h = maxy - miny, big = Math.Max(w, h);
			if (big == 0)
				return pts;
			bool uniform = Math.Min(w, h) / big <= DIM_THRESHOLD;
			double sx = SIZE / (uniform ? big : w), sy = SIZE / (uniform ? big : h);
			var result = new List<PointR>(pts.Count);
			foreach (var p in pts)
				result.Add(new PointR(p.X * sx, p.Y * sy, p.T));
			return result;
		}

		internal static PointR start_unit_vector(List<PointR> pts)
		{
			double dx = pts[START_INDEX].X - pts[0].X, dy = pts[START_INDEX].Y - pts[0].Y;
			double len = Math.Sqrt(dx * dx + dy * dy);
			return new PointR(dx / len, dy / len, 0);
		}

		internal static double angle_between(PointR a, PointR b)
		{
			return Math.Acos(Math.Max(-1, Math.Min(1, a.X * b.X + a.Y * b.Y)));
		}

		// Golden-section search for the rotation, within ANGLE_RANGE, that brings the points closest to the template.
		internal static double distance_at_best_angle(List<PointR> pts, List<PointR> template)
		{
			double a = -ANGLE_RANGE, b = ANGLE_RANGE;
			double x1 = PHI * a + (1 - PHI) * b, f1 = path_distance(rotate_by(pts, x1), template);
			double x2 = (1 - PHI) * a + PHI * b, f2 = path_distance(rotate_by(pts, x2), template);
			while (Math.Abs(b - a) > ANGLE_PRECISION) {
				if (f1 < f2) {
					b = x2;
					x2 = x1;
					f2 = f1;
					x1 = PHI * a + (1 - PHI) * b;
					f1 = path_distance(rotate_by(pts, x1), template);
				} else {
					a = x1;
					x1 = x2;
					f1 = f2;
					x2 = (1 - PHI) * a + PHI * b;
					f2 = path_distance(rotate_by(pts, x2), template);
				}
			}
			return Math.Min(f1, f2);
		}

		static double path_distance(List<PointR> a, List<PointR> b)
		{
			double d = 0;
			int n = Math.Min(a.Count, b.Count);
			for (int i = 0; i < n; i++)
				d += distance(a[i], b[i]);
			return d / n;
		}

		static PointR centroid(List<PointR> pts)
		{
			double x = 0, y = 0;
			foreach (var p in pts) {
				x += p.X;
				y += p.Y;
			}
			return new PointR(x / pts.Count, y / pts.Count, 0);
		}

		static double distance(PointR a, PointR b)
		{
			double dx = b.X - a.X, dy = b.Y - a.Y;
			return Math.Sqrt(dx * dx + dy * dy);
		}
	}
}
