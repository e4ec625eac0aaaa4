using System;
using CoreGraphics;
using UIKit;

namespace LordaRel.IOSLib
{
	// Scales and crops a UIImage (the web server's thumbnails, through XP.XImage).
	public class ImageResizer
	{
		public UIImage ModifiedImage;

		public ImageResizer(UIImage image)
		{
			ModifiedImage = image;
		}

		// the largest size within w x h that keeps the image's ratio
		public void RatioResize(float w, float h)
		{
			CGSize s = ModifiedImage.Size;
			double f = Math.Min(w / s.Width, h / s.Height);
			var size = new CGSize(Math.Round(s.Width * f), Math.Round(s.Height * f));
			UIGraphics.BeginImageContext(size);
			CGContext ctx = UIGraphics.GetCurrentContext();
			ctx.TranslateCTM(0, size.Height);
			ctx.ScaleCTM(1, -1);
			ctx.DrawImage(new CGRect(0, 0, size.Width, size.Height), ModifiedImage.CGImage);
			ModifiedImage = UIGraphics.GetImageFromCurrentImageContext();
			UIGraphics.EndImageContext();
		}

		// the middle w x h
		public void CropFill(float w, float h)
		{
			CGSize s = ModifiedImage.Size;
			var r = new CGRect(Math.Floor((s.Width - w) / 2), Math.Floor((s.Height - h) / 2), w, h);
			ModifiedImage = UIImage.FromImage(ModifiedImage.CGImage.WithImageInRect(r));
		}
	}
}
