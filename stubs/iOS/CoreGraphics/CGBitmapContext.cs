// Stand-in for CoreGraphics' CGBitmapContext (iOS): a CGContext drawing into a bitmap's bytes (the caller's buffer, or its own), 8 bits a component, RGBA as the flags say.
using System;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace CoreGraphics
{
	public partial class CGBitmapContext : CGContext
	{
		GCHandle pin;

		public CGBitmapContext (IntPtr data, nint width, nint height, nint bitsPerComponent, nint bytesPerRow, CGColorSpace colorSpace, CGImageAlphaInfo bitmapInfo)
			: this (data, width, height, bytesPerRow, (CGBitmapFlags)bitmapInfo)
		{
		}

		public CGBitmapContext (IntPtr data, nint width, nint height, nint bitsPerComponent, nint bytesPerRow, CGColorSpace colorSpace, CGBitmapFlags bitmapInfo)
			: this (data, width, height, bytesPerRow, bitmapInfo)
		{
		}

		public CGBitmapContext (byte [] data, nint width, nint height, nint bitsPerComponent, nint bytesPerRow, CGColorSpace colorSpace, CGImageAlphaInfo bitmapInfo)
			: this (data, width, height, bitsPerComponent, bytesPerRow, colorSpace, (CGBitmapFlags)bitmapInfo)
		{
		}

		// draws straight into data, which stays pinned until the context is disposed
		public CGBitmapContext (byte [] data, nint width, nint height, nint bitsPerComponent, nint bytesPerRow, CGColorSpace colorSpace, CGBitmapFlags bitmapInfo)
			: this (GCHandle.Alloc (data, GCHandleType.Pinned), width, height, bytesPerRow, bitmapInfo)
		{
		}

		CGBitmapContext (GCHandle pin, nint width, nint height, nint bytesPerRow, CGBitmapFlags flags)
			: this (pin.AddrOfPinnedObject (), width, height, bytesPerRow, flags)
		{
			this.pin = pin;
		}

		CGBitmapContext (IntPtr data, nint width, nint height, nint bytesPerRow, CGBitmapFlags flags)
			: base (host_make (data, width, height, bytesPerRow, flags))
		{
		}

		static SKBitmap host_make (IntPtr data, nint width, nint height, nint bytesPerRow, CGBitmapFlags flags)
		{
			var info = new SKImageInfo ((int)width, (int)height, CGImage.host_color_type (flags), CGImage.host_alpha_type ((CGImageAlphaInfo)(flags & CGBitmapFlags.AlphaInfoMask)));
			var bmp = new SKBitmap ();
			if (data == IntPtr.Zero) {
				bmp.TryAllocPixels (info, (int)bytesPerRow);
				bmp.Erase (SKColors.Transparent);
			} else
				bmp.InstallPixels (info, data, (int)bytesPerRow);
			return bmp;
		}

		public IntPtr Data { get { return host_bitmap.GetPixels (); } }
		public nint Width { get { return host_bitmap.Width; } }
		public nint Height { get { return host_bitmap.Height; } }
		public nint BytesPerRow { get { return host_bitmap.RowBytes; } }

		// a copy of the pixels as they are now
		public CGImage ToImage () { return host_snapshot (); }

		internal override void host_release ()
		{
			base.host_release ();
			if (pin.IsAllocated)
				pin.Free ();
		}

		~CGBitmapContext ()
		{
			if (pin.IsAllocated)
				pin.Free ();
		}
	}
}
