// Stand-in for CoreGraphics' CGRect (iOS): an origin and a size, with the geometry the code calls.
using System;
using System.Drawing;

namespace CoreGraphics
{
	public partial struct CGRect : IEquatable<CGRect>
	{
		public nfloat X { get; set; }
		public nfloat Y { get; set; }
		public nfloat Width { get; set; }
		public nfloat Height { get; set; }
		public static readonly CGRect Empty;

		public CGRect (nfloat x, nfloat y, nfloat width, nfloat height) { X = x; Y = y; Width = width; Height = height; }
		public CGRect (double x, double y, double width, double height) : this ((nfloat)x, (nfloat)y, (nfloat)width, (nfloat)height) { }
		public CGRect (float x, float y, float width, float height) : this ((nfloat)x, (nfloat)y, (nfloat)width, (nfloat)height) { }
		public CGRect (CGPoint location, CGSize size) : this (location.X, location.Y, size.Width, size.Height) { }

		public CGPoint Location { get { return new CGPoint (X, Y); } set { X = value.X; Y = value.Y; } }
		public CGSize Size { get { return new CGSize (Width, Height); } set { Width = value.Width; Height = value.Height; } }
		public nfloat Left { get { return X; } }
		public nfloat Top { get { return Y; } }
		public nfloat Right { get { return X + Width; } }
		public nfloat Bottom { get { return Y + Height; } }

		public nfloat GetMinX () { return Width < 0 ? X + Width : X; }
		public nfloat GetMinY () { return Height < 0 ? Y + Height : Y; }
		public nfloat GetMaxX () { return Width < 0 ? X : X + Width; }
		public nfloat GetMaxY () { return Height < 0 ? Y : Y + Height; }
		public nfloat GetMidX () { return X + Width / 2; }
		public nfloat GetMidY () { return Y + Height / 2; }

		public bool Contains (CGPoint p) { return p.X >= GetMinX () && p.X < GetMaxX () && p.Y >= GetMinY () && p.Y < GetMaxY (); }
		public bool Contains (nfloat x, nfloat y) { return Contains (new CGPoint (x, y)); }
		public bool Contains (CGRect r) { return r.GetMinX () >= GetMinX () && r.GetMaxX () <= GetMaxX () && r.GetMinY () >= GetMinY () && r.GetMaxY () <= GetMaxY (); }

		public void Offset (nfloat dx, nfloat dy) { X += dx; Y += dy; }
		public void Offset (CGPoint p) { Offset (p.X, p.Y); }
		public CGRect Inset (nfloat dx, nfloat dy) { return new CGRect (X + dx, Y + dy, Width - 2 * dx, Height - 2 * dy); }

		public static bool operator == (CGRect a, CGRect b) { return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height; }
		public static bool operator != (CGRect a, CGRect b) { return !(a == b); }
		public static implicit operator CGRect (RectangleF r) { return new CGRect (r.X, r.Y, r.Width, r.Height); }
		public static explicit operator RectangleF (CGRect r) { return new RectangleF ((float)r.X, (float)r.Y, (float)r.Width, (float)r.Height); }

		public bool Equals (CGRect o) { return this == o; }
		public override bool Equals (object o) { return o is CGRect r && this == r; }
		public override int GetHashCode () { return HashCode.Combine (X, Y, Width, Height); }
		public override string ToString () { return "{X=" + X + ",Y=" + Y + ",Width=" + Width + ",Height=" + Height + "}"; }
	}
}
