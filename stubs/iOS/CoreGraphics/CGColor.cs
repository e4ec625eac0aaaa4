// Stand-in for CoreGraphics' CGColor (iOS): an RGBA colour (components 0 to 1).
using System;
using SkiaSharp;

namespace CoreGraphics
{
	public partial class CGColor : IDisposable
	{
		readonly nfloat [] components;

		public CGColor (nfloat red, nfloat green, nfloat blue, nfloat alpha)
		{
			components = new [] { red, green, blue, alpha };
		}

		public CGColor (CGColorSpace colorspace, nfloat [] components) : this (components [0], components [1], components [2], components.Length > 3 ? components [3] : 1)
		{
		}

		public nfloat [] Components { get { return (nfloat [])components.Clone (); } }

		internal SKColor host_sk { get { return host_color (components [0], components [1], components [2], components [3]); } }

		internal static SKColor host_color (nfloat r, nfloat g, nfloat b, nfloat a)
		{
			return new SKColor (host_byte (r), host_byte (g), host_byte (b), host_byte (a));
		}

		static byte host_byte (nfloat v) { return (byte)Math.Round (Math.Max (0, Math.Min (1, (double)v)) * 255); }

		public void Dispose ()
		{
		}
	}
}
