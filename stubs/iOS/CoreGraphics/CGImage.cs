// Stand-in for CoreGraphics' CGImage (iOS): an immutable bitmap (SkiaSharp raster image); row 0 is the top.
using System;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace CoreGraphics
{
	public enum CGImageAlphaInfo : uint { None, PremultipliedLast, PremultipliedFirst, Last, First, NoneSkipLast, NoneSkipFirst, Only }

	[Flags]
	public enum CGBitmapFlags : uint
	{
		None, PremultipliedLast, PremultipliedFirst, Last, First, NoneSkipLast, NoneSkipFirst, Only,
		AlphaInfoMask = 0x1F, ByteOrderMask = 0x7000, ByteOrderDefault = 0,
		ByteOrder16Little = 0x1000, ByteOrder32Little = 0x2000, ByteOrder16Big = 0x3000, ByteOrder32Big = 0x4000,
	}

	public enum CGColorRenderingIntent { Default, AbsoluteColorimetric, RelativeColorimetric, Perceptual, Saturation }

	public partial class CGImage : IDisposable
	{
		internal readonly SKImage host_image;

		internal CGImage (SKImage image)
		{
			host_image = image;
		}

		// 8 bits a component, 4 components a pixel, laid out as the flags say
		public CGImage (int width, int height, int bitsPerComponent, int bitsPerPixel, int bytesPerRow, CGColorSpace colorSpace,
			CGBitmapFlags bitmapFlags, CGDataProvider provider, nfloat [] decode, bool shouldInterpolate, CGColorRenderingIntent intent)
		{
			var info = new SKImageInfo (width, height, host_color_type (bitmapFlags), host_alpha_type ((CGImageAlphaInfo)(bitmapFlags & CGBitmapFlags.AlphaInfoMask)));
			var h = GCHandle.Alloc (provider.host_bytes, GCHandleType.Pinned);
			try {
				using (var pm = new SKPixmap (info, h.AddrOfPinnedObject (), bytesPerRow))
					host_image = SKImage.FromPixelCopy (pm);
			} finally {
				h.Free ();
			}
		}

		internal static SKColorType host_color_type (CGBitmapFlags flags)
		{
			var a = (CGImageAlphaInfo)(flags & CGBitmapFlags.AlphaInfoMask);
			bool first = a == CGImageAlphaInfo.PremultipliedFirst || a == CGImageAlphaInfo.First || a == CGImageAlphaInfo.NoneSkipFirst;
			return first && (flags & CGBitmapFlags.ByteOrderMask) == CGBitmapFlags.ByteOrder32Little ? SKColorType.Bgra8888 : SKColorType.Rgba8888;
		}

		internal static SKAlphaType host_alpha_type (CGImageAlphaInfo a)
		{
			switch (a) {
			case CGImageAlphaInfo.Last: case CGImageAlphaInfo.First: return SKAlphaType.Unpremul;
			case CGImageAlphaInfo.None: case CGImageAlphaInfo.NoneSkipLast: case CGImageAlphaInfo.NoneSkipFirst: return SKAlphaType.Opaque;
			default: return SKAlphaType.Premul;
			}
		}

		public nint Width { get { return host_image.Width; } }
		public nint Height { get { return host_image.Height; } }

		// the part inside rect (pixels, from the top left); null when nothing is left
		public CGImage WithImageInRect (CGRect rect)
		{
			var r = SKRectI.Intersect (new SKRectI ((int)Math.Floor ((double)rect.Left), (int)Math.Floor ((double)rect.Top), (int)Math.Ceiling ((double)rect.Right), (int)Math.Ceiling ((double)rect.Bottom)), new SKRectI (0, 0, host_image.Width, host_image.Height));
			if (r.IsEmpty)
				return null;
			var sub = host_image.Subset (r);
			return sub == null ? null : new CGImage (sub);
		}

		public void Dispose ()
		{
		}
	}
}
