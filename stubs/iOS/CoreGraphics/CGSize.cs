// Stand-in for CoreGraphics' CGSize (iOS): a width and a height in points.
using System;
using System.Drawing;

namespace CoreGraphics
{
	public partial struct CGSize : IEquatable<CGSize>
	{
		public nfloat Width { get; set; }
		public nfloat Height { get; set; }
		public static readonly CGSize Empty;

		public CGSize (nfloat width, nfloat height) { Width = width; Height = height; }
		public CGSize (double width, double height) { Width = (nfloat)width; Height = (nfloat)height; }
		public CGSize (float width, float height) { Width = width; Height = height; }
		public CGSize (CGSize s) { Width = s.Width; Height = s.Height; }

		public static CGSize operator + (CGSize a, CGSize b) { return new CGSize (a.Width + b.Width, a.Height + b.Height); }
		public static CGSize operator - (CGSize a, CGSize b) { return new CGSize (a.Width - b.Width, a.Height - b.Height); }
		public static bool operator == (CGSize a, CGSize b) { return a.Width == b.Width && a.Height == b.Height; }
		public static bool operator != (CGSize a, CGSize b) { return !(a == b); }
		public static implicit operator CGSize (SizeF s) { return new CGSize (s.Width, s.Height); }
		public static explicit operator SizeF (CGSize s) { return new SizeF ((float)s.Width, (float)s.Height); }

		public bool Equals (CGSize o) { return this == o; }
		public override bool Equals (object o) { return o is CGSize s && this == s; }
		public override int GetHashCode () { return HashCode.Combine (Width, Height); }
		public override string ToString () { return "{Width=" + Width + ", Height=" + Height + "}"; }
	}
}
