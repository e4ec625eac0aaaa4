// Stand-in for CoreAnimation's CATransform3D (iOS): a 4x4 transform of row vectors (translation in m41..m43), with its maths.
using System;
using CoreGraphics;

namespace CoreAnimation
{
	public partial struct CATransform3D : IEquatable<CATransform3D>
	{
		public nfloat m11, m12, m13, m14;
		public nfloat m21, m22, m23, m24;
		public nfloat m31, m32, m33, m34;
		public nfloat m41, m42, m43, m44;

		public static readonly CATransform3D Identity = new CATransform3D { m11 = 1, m22 = 1, m33 = 1, m44 = 1 };

		public bool IsIdentity { get { return this == Identity; } }

		public static CATransform3D MakeFromAffine (CGAffineTransform m)
		{
			var t = Identity;
			t.m11 = m.xx; t.m12 = m.yx;
			t.m21 = m.xy; t.m22 = m.yy;
			t.m41 = m.x0; t.m42 = m.y0;
			return t;
		}

		public static CATransform3D MakeTranslation (nfloat tx, nfloat ty, nfloat tz)
		{
			var t = Identity;
			t.m41 = tx; t.m42 = ty; t.m43 = tz;
			return t;
		}

		public static CATransform3D MakeScale (nfloat sx, nfloat sy, nfloat sz)
		{
			var t = Identity;
			t.m11 = sx; t.m22 = sy; t.m33 = sz;
			return t;
		}

		// by angle radians about the axis (x, y, z)
		public static CATransform3D MakeRotation (nfloat angle, nfloat x, nfloat y, nfloat z)
		{
			double len = Math.Sqrt ((double)(x * x + y * y + z * z));
			if (len == 0)
				return Identity;
			double ux = x / len, uy = y / len, uz = z / len, c = Math.Cos (angle), s = Math.Sin (angle), k = 1 - c;
			var t = Identity;
			t.m11 = (nfloat)(c + ux * ux * k);      t.m12 = (nfloat)(ux * uy * k + uz * s); t.m13 = (nfloat)(ux * uz * k - uy * s);
			t.m21 = (nfloat)(uy * ux * k - uz * s); t.m22 = (nfloat)(c + uy * uy * k);      t.m23 = (nfloat)(uy * uz * k + ux * s);
			t.m31 = (nfloat)(uz * ux * k + uy * s); t.m32 = (nfloat)(uz * uy * k - ux * s); t.m33 = (nfloat)(c + uz * uz * k);
			return t;
		}

		nfloat [] host_cells {
			get { return new [] { m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34, m41, m42, m43, m44 }; }
		}

		static CATransform3D host_from (nfloat [] c)
		{
			return new CATransform3D {
				m11 = c [0], m12 = c [1], m13 = c [2], m14 = c [3], m21 = c [4], m22 = c [5], m23 = c [6], m24 = c [7],
				m31 = c [8], m32 = c [9], m33 = c [10], m34 = c [11], m41 = c [12], m42 = c [13], m43 = c [14], m44 = c [15]
			};
		}

		// this transform, then b
		public CATransform3D Concat (CATransform3D b)
		{
			nfloat [] x = host_cells, y = b.host_cells, r = new nfloat [16];
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					for (int k = 0; k < 4; k++)
						r [i * 4 + j] += x [i * 4 + k] * y [k * 4 + j];
			return host_from (r);
		}

		public CATransform3D Translate (nfloat tx, nfloat ty, nfloat tz) { return MakeTranslation (tx, ty, tz).Concat (this); }
		public CATransform3D Scale (nfloat sx, nfloat sy, nfloat sz) { return MakeScale (sx, sy, sz).Concat (this); }
		public CATransform3D Scale (nfloat s) { return Scale (s, s, s); }
		public CATransform3D Rotate (nfloat angle, nfloat x, nfloat y, nfloat z) { return MakeRotation (angle, x, y, z).Concat (this); }

		// Gauss-Jordan elimination; a singular transform comes back unchanged, as CoreAnimation does
		public CATransform3D Invert ()
		{
			double [,] a = new double [4, 8];
			var c = host_cells;
			for (int i = 0; i < 4; i++) {
				for (int j = 0; j < 4; j++)
					a [i, j] = c [i * 4 + j];
				a [i, 4 + i] = 1;
			}
			for (int col = 0; col < 4; col++) {
				int piv = col;
				for (int r = col + 1; r < 4; r++)
					if (Math.Abs (a [r, col]) > Math.Abs (a [piv, col]))
						piv = r;
				if (Math.Abs (a [piv, col]) < 1e-12)
					return this;
				for (int j = 0; j < 8; j++) {
					double tmp = a [col, j]; a [col, j] = a [piv, j]; a [piv, j] = tmp;
				}
				double d = a [col, col];
				for (int j = 0; j < 8; j++)
					a [col, j] /= d;
				for (int r = 0; r < 4; r++)
					if (r != col && a [r, col] != 0) {
						double f = a [r, col];
						for (int j = 0; j < 8; j++)
							a [r, j] -= f * a [col, j];
					}
			}
			var o = new nfloat [16];
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					o [i * 4 + j] = (nfloat)a [i, 4 + j];
			return host_from (o);
		}

		// the 2D part
		internal CGAffineTransform host_affine { get { return new CGAffineTransform (m11, m12, m21, m22, m41, m42); } }

		// cell by cell, from a (0) to b (1)
		internal static CATransform3D host_lerp (CATransform3D a, CATransform3D b, double f)
		{
			nfloat [] x = a.host_cells, y = b.host_cells;
			for (int i = 0; i < 16; i++)
				x [i] = (nfloat)(x [i] + (y [i] - x [i]) * f);
			return host_from (x);
		}

		public static bool operator == (CATransform3D a, CATransform3D b)
		{
			nfloat [] x = a.host_cells, y = b.host_cells;
			for (int i = 0; i < 16; i++)
				if (x [i] != y [i])
					return false;
			return true;
		}
		public static bool operator != (CATransform3D a, CATransform3D b) { return !(a == b); }
		public bool Equals (CATransform3D o) { return this == o; }
		public override bool Equals (object o) { return o is CATransform3D t && this == t; }
		public override int GetHashCode () { return HashCode.Combine (m11, m22, m33, m41, m42, m43); }
		public override string ToString () { return "[" + string.Join (" ", host_cells) + "]"; }
	}
}
