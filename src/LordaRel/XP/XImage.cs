/*
 * Wraps a UIImage so callers can load it from a path or the app bundle, write it as JPEG or PNG,
 * and get resized images through ImageResizer. Each resize returns a new XImage, except that
 * ResizeLim returns this same instance when no shrinking is needed.
 */
using System;
using CoreGraphics;
using UIKit;
using Foundation;
using ObjCRuntime;

namespace LordaRel.XP
{
	public class XImage
	{
		public UIImage image;


		public XImage ()
		{
		}

		public XImage(UIImage image)
		{
			this.image = image;
		}


		public static XImage FromFile (string fname)
		{
			var img = new XImage();
			img.image = UIImage.FromFile (fname);
			return img;
		}

		public static XImage FromResource (string fname)
		{
			var img = new XImage();
			img.image = UIImage.FromBundle  (fname);
			return img;
		}

		public void SaveFileJpeg (string fname)
		{
			NSData idata;
			NSError err;
			idata = image.AsJPEG();
			idata.Save (fname, true, out err);
		}
			
		public void SaveFilePng (string fname)
		{
			NSData idata;
			NSError err;

			idata = image.AsPNG();
			idata.Save (fname, true, out err);
		}


		public XImage ResizeMax (float x, float y)
		{
			var res = new XImage ();

			float w, h;
			// Comparing the image aspect a1 with the target aspect a2 sets one side to fit the box
			// exactly so the scaled image covers the box. For example, 400x200 into 100x100 gives
			// h=100 and w=200, and CropFill trims that to 100x100.
			float a1 = (float)(image.Size.Width / image.Size.Height);
			float a2 = x / y;

			if (a1 < a2) {
				w = x;
				h = y * a2 / a1;
			} else {
				h = y;
				w = x * a1 / a2;
			}

			// Resize
			LordaRel.IOSLib.ImageResizer ir;
			ir = new LordaRel.IOSLib.ImageResizer (image);

			ir.RatioResize (w, h);
			ir.CropFill (x, y);

			res.image = ir.ModifiedImage;

			return res;
		}

		public XImage ResizeLim (float x, float y)
		{
			var res = new XImage ();

			float x1 = Math.Min (x, y);
			// Only the larger of x and y is used, as a cap on the longer side: 3000x2000 with 800
			// and 1200 becomes 1200x800.
			float y1 = Math.Max (x, y);

			float w, h;
			CGSize s = image.Size;
			if (s.Width > s.Height) {		// Landscape

				if (s.Width < y1) {
					return this;
				}

				w = y1;
				h = (float)(s.Height * w / s.Width);

			} else {						// Portrait

				if (s.Height < y1) {
					return this;
				}

				h = y1;
				w = (float)(s.Width * h / s.Height);

			}

			// Resize
			LordaRel.IOSLib.ImageResizer ir;
			ir = new LordaRel.IOSLib.ImageResizer (image);

			ir.RatioResize (w, h);

			res.image = ir.ModifiedImage;

			return res;

		}


	}
} 
