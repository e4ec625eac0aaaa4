// Stand-in for CoreAnimation's CAMediaTimingFunction (iOS): an animation's pacing, a cubic Bezier from (0,0) to (1,1).
using System;
using CoreGraphics;
using Foundation;

namespace CoreAnimation
{
	public partial class CAMediaTimingFunction : NSObject
	{
		public static readonly NSString Linear = new NSString ("linear");
		public static readonly NSString EaseIn = new NSString ("easeIn");
		public static readonly NSString EaseOut = new NSString ("easeOut");
		public static readonly NSString EaseInEaseOut = new NSString ("easeInEaseOut");
		public static readonly NSString Default = new NSString ("default");

		readonly double x1, y1, x2, y2;

		CAMediaTimingFunction (double x1, double y1, double x2, double y2)
		{
			this.x1 = x1; this.y1 = y1; this.x2 = x2; this.y2 = y2;
		}

		public static CAMediaTimingFunction FromName (NSString name)
		{
			if (name == null || name.ToString () == Linear.ToString ())
				return new CAMediaTimingFunction (0, 0, 1, 1);
			switch (name.ToString ()) {
			case "easeIn": return new CAMediaTimingFunction (0.42, 0, 1, 1);
			case "easeOut": return new CAMediaTimingFunction (0, 0, 0.58, 1);
			case "easeInEaseOut": return new CAMediaTimingFunction (0.42, 0, 0.58, 1);
			default: return new CAMediaTimingFunction (0.25, 0.1, 0.25, 1);
			}
		}

		// 0 is (0,0), 1 and 2 the control points, 3 is (1,1)
		public CGPoint GetControlPoint (nint index)
		{
			switch ((long)index) {
			case 0: return new CGPoint (0, 0);
			case 1: return new CGPoint ((nfloat)x1, (nfloat)y1);
			case 2: return new CGPoint ((nfloat)x2, (nfloat)y2);
			case 3: return new CGPoint (1, 1);
			default: throw new ArgumentOutOfRangeException ("index");
			}
		}

		static double bezier (double a, double b, double t)
		{
			double u = 1 - t;
			return 3 * u * u * t * a + 3 * u * t * t * b + t * t * t;
		}

		// the paced fraction at time fraction x: solves the curve's x for t by bisection, gives its y
		internal double host_solve (double x)
		{
			if (x <= 0 || x >= 1)
				return x <= 0 ? 0 : 1;
			double lo = 0, hi = 1, t = x;
			for (int i = 0; i < 40; i++) {
				t = (lo + hi) / 2;
				if (bezier (x1, x2, t) < x)
					lo = t;
				else
					hi = t;
			}
			return bezier (y1, y2, t);
		}
	}
}
