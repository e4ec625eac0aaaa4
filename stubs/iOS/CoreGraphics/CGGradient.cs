// Stand-in for CoreGraphics' CGGradient (iOS): colours at locations 0 to 1, drawn along a line.
using System;
using SkiaSharp;

namespace CoreGraphics
{
	[Flags]
	public enum CGGradientDrawingOptions : uint { None = 0, DrawsBeforeStartLocation = 1, DrawsAfterEndLocation = 2 }

	public partial class CGGradient : IDisposable
	{
		internal readonly SKColor [] host_colors;
		internal readonly float [] host_locations;

		// four components (RGBA) a colour; locations spread evenly when null
		public CGGradient (CGColorSpace colorspace, nfloat [] components, nfloat [] locations)
		{
			int n = components.Length / 4;
			host_colors = new SKColor [n];
			host_locations = new float [n];
			for (int i = 0; i < n; i++) {
				host_colors [i] = CGColor.host_color (components [i * 4], components [i * 4 + 1], components [i * 4 + 2], components [i * 4 + 3]);
				host_locations [i] = locations != null ? (float)locations [i] : n == 1 ? 0 : i / (float)(n - 1);
			}
		}

		public void Dispose ()
		{
		}
	}
}
