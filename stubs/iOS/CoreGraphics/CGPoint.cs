// Stand-in for CoreGraphics' CGPoint (iOS): a point in points.
using System;
using System.Drawing;

namespace CoreGraphics
{
	public partial struct CGPoint : IEquatable<CGPoint>
	{
		public nfloat X { get; set; }
		public nfloat Y { get; set; }
		public static readonly CGPoint Empty;

		public CGPoint (nfloat x, nfloat y) { X = x; Y = y; }
		public CGPoint (double x, double y) { X = (nfloat)x; Y = (nfloat)y; }
		public CGPoint (float x, float y) { X = x; Y = y; }
		public CGPoint (CGPoint p) { X = p.X; Y = p.Y; }

		public static CGPoint operator + (CGPoint p, CGSize s) { return new CGPoint (p.X + s.Width, p.Y + s.Height); }
		public static CGPoint operator - (CGPoint p, CGSize s) { return new CGPoint (p.X - s.Width, p.Y - s.Height); }
		public static bool operator == (CGPoint a, CGPoint b) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator != (CGPoint a, CGPoint b) { return !(a == b); }
		public static implicit operator CGPoint (PointF p) { return new CGPoint (p.X, p.Y); }
		public static explicit operator PointF (CGPoint p) { return new PointF ((float)p.X, (float)p.Y); }

		public bool Equals (CGPoint o) { return this == o; }
		public override bool Equals (object o) { return o is CGPoint p && this == p; }
		public override int GetHashCode () { return HashCode.Combine (X, Y); }
		public override string ToString () { return "{X=" + X + ", Y=" + Y + "}"; }
	}
}
