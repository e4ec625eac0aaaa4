// Stand-in for UIKit's UIImage (iOS): an image loaded from a file, the bundle or data (decoded by SkiaSharp), with its scale, PNG/JPEG encoding and cap insets.
using System;
using System.IO;
using CoreGraphics;
using Foundation;
using SkiaSharp;

namespace UIKit
{
	public partial class UIImage : NSObject
	{
		readonly CGImage image;
		readonly nfloat scale;

		public UIImage (CGImage image) : this (image, 1) { }

		UIImage (CGImage image, nfloat scale)
		{
			this.image = image;
			this.scale = scale;
		}

		public static UIImage FromImage (CGImage image) { return image == null ? null : new UIImage (image); }

		internal static UIImage host_from (CGImage image, nfloat scale) { return new UIImage (image, scale); }

		// null when the bytes are no image SkiaSharp can decode
		public static UIImage LoadFromData (NSData data) { return LoadFromData (data, 1); }

		public static UIImage LoadFromData (NSData data, nfloat scale)
		{
			if (data == null)
				return null;
			using (var encoded = SKData.CreateCopy (data.host_bytes))
			using (var lazy = SKImage.FromEncodedData (encoded)) {
				var raster = lazy?.ToRasterImage (true);
				return raster == null ? null : new UIImage (new CGImage (raster), scale);
			}
		}

		// a relative name is in the bundle, which is the app's current folder on iOS; the @2x file is taken on this scale 2 screen when there is one; null when missing
		public static UIImage FromFile (string filename)
		{
			if (string.IsNullOrEmpty (filename))
				return null;
			var path = Path.IsPathRooted (filename) ? filename : Path.Combine (NSBundle.MainBundle.BundlePath, filename);
			var ext = Path.GetExtension (path);
			var hi = path.Substring (0, path.Length - ext.Length) + "@2x" + ext;
			if (UIScreen.MainScreen.Scale >= 2 && !path.Contains ("@2x") && File.Exists (hi))
				return LoadFromData (NSData.FromFile (hi), 2);
			return LoadFromData (NSData.FromFile (path), path.Contains ("@2x") ? 2 : 1);
		}

		// a PNG of the bundle when the name has no extension
		public static UIImage FromBundle (string name)
		{
			if (string.IsNullOrEmpty (name))
				return null;
			return FromFile (Path.HasExtension (name) ? name : name + ".png");
		}

		public CGImage CGImage { get { return image; } }
		public CGSize Size { get { return new CGSize (image.Width / scale, image.Height / scale); } }

		public UIEdgeInsets CapInsets { get; private set; }

		// the same pixels, stretched between the insets when drawn
		public UIImage CreateResizableImage (UIEdgeInsets capInsets)
		{
			return new UIImage (image, scale) { CapInsets = capInsets };
		}

		public NSData AsPNG () { return host_encode (SKEncodedImageFormat.Png, 100); }
		public NSData AsJPEG () { return AsJPEG (1); }
		public NSData AsJPEG (nfloat compressionQuality) { return host_encode (SKEncodedImageFormat.Jpeg, (int)Math.Round ((double)compressionQuality * 100)); }

		NSData host_encode (SKEncodedImageFormat format, int quality)
		{
			using (var data = image.host_image.Encode (format, quality))
				return data == null ? null : NSData.FromArray (data.ToArray ());
		}

		public override string Description { get { return "UIImage " + Size + " @" + scale + "x"; } }
	}
}
