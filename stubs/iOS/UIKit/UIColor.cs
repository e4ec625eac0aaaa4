// Stand-in for UIKit's UIColor (iOS): an RGBA colour.
using System;
using Foundation;

namespace UIKit
{
	public partial class UIColor : NSObject
	{
		public nfloat R { get; private set; }
		public nfloat G { get; private set; }
		public nfloat B { get; private set; }
		public nfloat A { get; private set; }

		public UIColor (nfloat red, nfloat green, nfloat blue, nfloat alpha)
		{
			R = clamp (red); G = clamp (green); B = clamp (blue); A = clamp (alpha);
		}

		static nfloat clamp (nfloat v) { return v < 0 ? 0 : v > 1 ? 1 : v; }

		public static UIColor FromRGBA (nfloat red, nfloat green, nfloat blue, nfloat alpha) { return new UIColor (red, green, blue, alpha); }
		public static UIColor FromRGBA (int red, int green, int blue, int alpha) { return new UIColor (red / 255f, green / 255f, blue / 255f, alpha / 255f); }
		public static UIColor FromRGB (nfloat red, nfloat green, nfloat blue) { return new UIColor (red, green, blue, 1); }
		public static UIColor FromRGB (int red, int green, int blue) { return FromRGBA (red, green, blue, 255); }

		public static UIColor Black { get { return new UIColor (0, 0, 0, 1); } }
		public static UIColor White { get { return new UIColor (1, 1, 1, 1); } }
		public static UIColor Clear { get { return new UIColor (0, 0, 0, 0); } }
		public static UIColor Red { get { return new UIColor (1, 0, 0, 1); } }
		public static UIColor Green { get { return new UIColor (0, 1, 0, 1); } }
		public static UIColor Gray { get { return new UIColor (0.5f, 0.5f, 0.5f, 1); } }
		public static UIColor DarkGray { get { return new UIColor (1 / 3f, 1 / 3f, 1 / 3f, 1); } }
		public static UIColor LightGray { get { return new UIColor (2 / 3f, 2 / 3f, 2 / 3f, 1); } }
		public static UIColor Orange { get { return new UIColor (1, 0.5f, 0, 1); } }

		public override bool Equals (object o) { return o is UIColor c && c.R == R && c.G == G && c.B == B && c.A == A; }
		public override int GetHashCode () { return HashCode.Combine (R, G, B, A); }
		public override string Description { get { return string.Format ("UIColor({0:0.###} {1:0.###} {2:0.###} {3:0.###})", (double)R, (double)G, (double)B, (double)A); } }
	}
}
