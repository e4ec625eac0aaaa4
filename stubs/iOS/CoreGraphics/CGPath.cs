// Stand-in for CoreGraphics' CGPath (iOS): a mutable path of lines, arcs, rectangles and ellipses (a SkiaSharp path).
using System;
using SkiaSharp;

namespace CoreGraphics
{
	public partial class CGPath : IDisposable
	{
		internal readonly SKPath host_path = new SKPath ();

		public CGPath () { }

		public void MoveToPoint (nfloat x, nfloat y) { host_path.MoveTo ((float)x, (float)y); }
		public void AddLineToPoint (nfloat x, nfloat y) { host_path.LineTo ((float)x, (float)y); }

		// the arc of the radius tangent to the lines current point -> (x1, y1) -> (x2, y2)
		public void AddArcToPoint (nfloat x1, nfloat y1, nfloat x2, nfloat y2, nfloat radius)
		{
			host_path.ArcTo ((float)x1, (float)y1, (float)x2, (float)y2, (float)radius);
		}

		public void AddLines (CGPoint [] points)
		{
			for (int i = 0; i < points.Length; i++)
				if (i == 0)
					MoveToPoint (points [i].X, points [i].Y);
				else
					AddLineToPoint (points [i].X, points [i].Y);
		}

		public void AddRect (CGRect rect) { host_path.AddRect (CGContext.host_rect (rect)); }
		public void AddEllipseInRect (CGRect rect) { host_path.AddOval (CGContext.host_rect (rect)); }
		public void CloseSubpath () { host_path.Close (); }

		public void Dispose ()
		{
		}
	}
}
