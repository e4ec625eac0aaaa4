// Stand-in for CoreGraphics' CGAffineTransform (iOS): a 2D affine matrix [xx yx; xy yy; x0 y0].
using System;

namespace CoreGraphics
{
	public partial struct CGAffineTransform : IEquatable<CGAffineTransform>
	{
		public nfloat xx, yx, xy, yy, x0, y0;

		public CGAffineTransform (nfloat xx, nfloat yx, nfloat xy, nfloat yy, nfloat x0, nfloat y0)
		{
			this.xx = xx; this.yx = yx; this.xy = xy; this.yy = yy; this.x0 = x0; this.y0 = y0;
		}

		public static CGAffineTransform MakeIdentity () { return new CGAffineTransform (1, 0, 0, 1, 0, 0); }
		public static CGAffineTransform MakeScale (nfloat sx, nfloat sy) { return new CGAffineTransform (sx, 0, 0, sy, 0, 0); }
		public static CGAffineTransform MakeTranslation (nfloat tx, nfloat ty) { return new CGAffineTransform (1, 0, 0, 1, tx, ty); }
		public static CGAffineTransform MakeRotation (nfloat angle)
		{
			nfloat c = (nfloat)Math.Cos (angle), s = (nfloat)Math.Sin (angle);
			return new CGAffineTransform (c, s, -s, c, 0, 0);
		}

		// scales first, then this transform
		public void Scale (nfloat sx, nfloat sy) { this = Multiply (MakeScale (sx, sy), this); }

		public bool IsIdentity { get { return this == MakeIdentity (); } }

		// a then b
		public static CGAffineTransform Multiply (CGAffineTransform a, CGAffineTransform b)
		{
			return new CGAffineTransform (a.xx * b.xx + a.yx * b.xy, a.xx * b.yx + a.yx * b.yy,
				a.xy * b.xx + a.yy * b.xy, a.xy * b.yx + a.yy * b.yy,
				a.x0 * b.xx + a.y0 * b.xy + b.x0, a.x0 * b.yx + a.y0 * b.yy + b.y0);
		}
		public static CGAffineTransform operator * (CGAffineTransform a, CGAffineTransform b) { return Multiply (a, b); }

		public CGAffineTransform Invert ()
		{
			nfloat d = xx * yy - yx * xy;
			if (d == 0)
				return this;
			return new CGAffineTransform (yy / d, -yx / d, -xy / d, xx / d, (xy * y0 - yy * x0) / d, (yx * x0 - xx * y0) / d);
		}

		public CGPoint TransformPoint (CGPoint p) { return new CGPoint (xx * p.X + xy * p.Y + x0, yx * p.X + yy * p.Y + y0); }
		public CGSize TransformSize (CGSize s) { return new CGSize (xx * s.Width + xy * s.Height, yx * s.Width + yy * s.Height); }

		public static bool operator == (CGAffineTransform a, CGAffineTransform b)
		{
			return a.xx == b.xx && a.yx == b.yx && a.xy == b.xy && a.yy == b.yy && a.x0 == b.x0 && a.y0 == b.y0;
		}
		public static bool operator != (CGAffineTransform a, CGAffineTransform b) { return !(a == b); }
		public bool Equals (CGAffineTransform o) { return this == o; }
		public override bool Equals (object o) { return o is CGAffineTransform t && this == t; }
		public override int GetHashCode () { return HashCode.Combine (xx, yx, xy, yy, x0, y0); }
		public override string ToString () { return "[" + xx + ", " + yx + ", " + xy + ", " + yy + ", " + x0 + ", " + y0 + "]"; }
	}
}
