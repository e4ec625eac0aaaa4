/*
 * Builds small UIKit images by drawing into Core Graphics bitmap contexts: text and icon sprites
 * with their widths, a three-line label panel, one-colour swatches, cropped, composited and tinted
 * images. Each drawing method makes an RGBA bitmap with alpha stored last and premultiplied, draws
 * into it, and wraps ToImage in a UIImage before the context is disposed. Text drawn with the
 * CGContext text calls passes through utf8_to_mac first, because those calls take one byte per
 * character.
 */
using System;
using System.Drawing;
using UIKit;
using Foundation;
using CoreGraphics;
using CoreText;

namespace LordaRel.IOSLib {
public class ImageUtil
{
  public ImageUtil() {
  }

/// <summary>
/// Walks w*h pixels of 4 bytes, with alpha in byte 3, and scales each colour channel by 255/alpha
/// to undo premultiplication. Opaque and fully transparent pixels are skipped, so alpha 0 is never
/// divided by. For example, alpha 128 and red 64 give 64*255/128 = 127. The buffer must hold w*h*4
/// bytes with no row padding.
/// </summary>
public static unsafe void remove_premultipled(nint data,int w,int h) {
	int n=w*h;
	byte* p=(byte*)((IntPtr)data).ToPointer();
	
	for(int i=0;i<n;i++,p+=4) {
		byte r=p[3];
		
		switch(r) {
		case 0xff: continue;
		case 0x00: continue;
		default:
			p[0]=(byte)(((int)p[0]*0xff/r));
			p[1]=(byte)(((int)p[1]*0xff/r));
			p[2]=(byte)(((int)p[2]*0xff/r));
			break;
		}
	}
}

/// <summary>
/// Runs the same in-place un-premultiply pass as remove_premultipled over w*h RGBA pixels.
/// </summary>
public static unsafe void trim_real(nint data,int w,int h,int xlim,int ylim) {
	int n=w*h;
	byte* p=(byte*)((IntPtr)data).ToPointer();

	for(int i=0;i<n;i++,p+=4) {
		byte r=p[3];
		
		switch(r) {
		case 0xff: continue;
		case 0x00: continue;
		default:
			p[0]=(byte)(((int)p[0]*0xff/r));
			p[1]=(byte)(((int)p[1]*0xff/r));
			p[2]=(byte)(((int)p[2]*0xff/r));
			break;
		}
	}
}

// return UIImage width size to stop overlaps!

public static sprite_image sprite_icon(string text1,int type) {

	// Type 4 picks dest.png; every other type, including 1, keeps waypoint.png.
	string fn="waypoint.png";

	if(type==1) fn="waypoint.png";
	if(type==4) fn="dest.png";

	sprite_image ret=new sprite_image();

	ret.image=UIImage.LoadFromData(NSData.FromFile(MainSpace.App.resource(fn)));
	// The width comes from the image size, not from the text.
	ret.sprite_width=(int)ret.image.Size.Width;

	return ret;
}

public static sprite_image sprite_text(string text1) {

	sprite_image ret=new sprite_image();

		using (var cs = CGColorSpace.CreateDeviceRGB ())
		{
			// The bitmap is sized in pixels (128x18 points times the screen scale), and the CTM
			// scale lets the drawing below work in points.
			nfloat scale=UIScreen.MainScreen.Scale;

			int h=(int)((18)*scale);
			int w=(int)((128)*scale);
			
			int X=2;
			const int Y=4;

			using (var context = new CGBitmapContext (IntPtr.Zero, w, h, 8, w * 4, cs, CGImageAlphaInfo.PremultipliedLast)) {

				context.TranslateCTM(0,0);
				context.ScaleCTM(scale,scale);
				
				context.SelectFont("Helvetica",17,CGTextEncoding.MacRoman);
				
				var components = UIColor.Orange.CGColor.Components;
				context.SetFillColor(components[0],components[1],components[2],components[3]);
				
				context.SetTextDrawingMode(CGTextDrawingMode.Fill);
				
				context.ShowTextAtPoint(X,Y,utf8_to_mac(text1));

				// After drawing, the text position is at the end of the last glyph, so the width
				// includes the 2-point left margin. For example, text 60 points long gives 62.
				ret.sprite_width=(int)(context.TextPosition.X);
				
				// Pixels are un-premultiplied in the context's own buffer before ToImage takes its
				// snapshot.
				remove_premultipled(context.Data,w,h);

				ret.image=UIImage.FromImage(context.ToImage());

				return ret;
			}
		}
}

public static byte [] utf8_to_mac(string txt) {
	// ASCII encoding gives one byte per character and turns non-ASCII characters into '?', so byte
	// indexes match string indexes.
	byte[] txt8=System.Text.Encoding.ASCII.GetBytes(txt);
	// Only the first degree sign is set to 0xa1; any later ones stay '?'.
	int i=txt.IndexOf("°");
	if(i!=-1) {
		txt8[i]=0xa1;
	}
	return txt8;
}

public static UIImage imageWithColor(UIColor color) {
	// Makes a 1x1 image of one colour, which stretches to fill when used as a button background.
	CGRect rect=new CGRect(0.0f, 0.0f, 1.0f, 1.0f);
	UIGraphics.BeginImageContext(rect.Size);
	CGContext context = UIGraphics.GetCurrentContext();

	context.SetFillColor(color.CGColor);
	context.FillRect(rect);

	UIImage image = UIGraphics.GetImageFromCurrentImageContext();

	UIGraphics.EndImageContext();

	return image;
}

public static UIImage select_image(UIImage template,string text1,string text2,string text3) {

   // The panel is a fixed 171x57: the template covers it all, then a 90%-opaque white box with a
   // faint outline covers from x=45 to the right edge.
   var bounds=new RectangleF(0,0,171,57);

	using (var cs = CGColorSpace.CreateDeviceRGB ())
	using (var context = new CGBitmapContext (IntPtr.Zero, (int)bounds.Width, (int)bounds.Height, 8, (int)bounds.Width * 4, cs, CGImageAlphaInfo.PremultipliedLast)) {

		const int x=45;
		
		context.TranslateCTM(0,0);
		context.DrawImage(new CGRect(0,0,171,57),template.CGImage);

		context.SetFillColor(1,1,1,0.9f);
		context.FillRect(new CGRect(x,0,171,57));
		
		context.SetFillColor(0,0,0,.4f);
		context.StrokeRect(new CGRect(x,0,171-(x+1),57));
		
		context.SelectFont("Helvetica",12,CGTextEncoding.MacRoman);
		context.SetFillColor(0,0,0,1f);
		context.SetTextDrawingMode(CGTextDrawingMode.Fill);
		// The origin is at the bottom left, so baseline 44 puts text1 on top and text3 at the
		// bottom.
		context.ShowTextAtPoint(x+5,44,utf8_to_mac(text1));
		context.SetTextDrawingMode(CGTextDrawingMode.Fill);
		context.ShowTextAtPoint(x+5,27,utf8_to_mac(text2));
		context.SetTextDrawingMode(CGTextDrawingMode.Fill);
		context.ShowTextAtPoint(x+5,8,utf8_to_mac(text3));

		return UIImage.FromImage (context.ToImage ());
	}	
}

/// <summary>
/// Draws the image upright, then flips the CTM so y=0 is the top and clears everything right of
/// xlim and below ylim. For example, w=100 and xlim=60 clears columns 60 to 99.
/// </summary>
public static UIImage limit_width(UIImage img,int w,int h,int xlim,int ylim) {

   var bounds=new RectangleF(0,0,w,h);

	using (var cs = CGColorSpace.CreateDeviceRGB ())
	using (var context = new CGBitmapContext (IntPtr.Zero, (int)bounds.Width, (int)bounds.Height, 8, (int)bounds.Width * 4, cs, CGImageAlphaInfo.PremultipliedLast)) {
		
		context.DrawImage(new CGRect(0,0,w,h),img.CGImage);

		context.TranslateCTM(0,h);
		context.ScaleCTM(1,-1);

		// In Clear blend mode, both filled rectangles become fully transparent instead of being
		// painted.
		context.SetBlendMode(CGBlendMode.Clear);
		context.FillRect(new CGRect(xlim,0,w-xlim,h));

		context.FillRect(new CGRect(0,ylim,w,h-ylim));

		return UIImage.FromImage (context.ToImage ());
	}
}

// seem to be some sort of truncation, 15,15 offset works

public static UIImage core_text_test(int w,int h) {

	var font1=UIFont.SystemFontOfSize(44);
	
	var font2=new CTFont(font1.Name,font1.PointSize);
	
	string  text="7898nm @ 1 °";

	var path=new CGPath();
	path.AddRect(new CGRect(3,3,512,20));
	
	var attrString=new NSAttributedString(text,new CTStringAttributes{ForegroundColor=UIColor.White.CGColor,Font=font2});
	var line = new CTLine(attrString);
	
	CGRect b=line.GetBounds (CTLineBoundsOptions.UseGlyphPathBounds);

      // The w and h arguments are replaced by a fixed 300x150 canvas.
      w=300;
      h=150;

	using (var cs = CGColorSpace.CreateDeviceRGB ())
	using (var context = new CGBitmapContext (IntPtr.Zero, w, h, 8, w * 4, cs, CGImageAlphaInfo.PremultipliedLast)) {
		
		context.SetFillColor (0,0,204,255);
		context.FillRect(new CGRect(0,0,w,h));

		context.SetShouldSmoothFonts(true);

		context.TranslateCTM(15,15);

		line.Draw (context);

		return UIImage.FromImage (context.ToImage ());
	}
}

public static UIImage button_image(CGSize size,UIImage bgi,UIImage img,float scale) {
	int w=(int)size.Width, h=(int)size.Height;

	using (var cs = CGColorSpace.CreateDeviceRGB ())
	using (var context = new CGBitmapContext (IntPtr.Zero, w, h, 8, w * 4, cs, CGImageAlphaInfo.PremultipliedLast)) {
		
		context.DrawImage(new CGRect(0,0,w,h),bgi.CGImage);
		
		// The overlay is centred: w=100 and scale 0.6 give x=20 and width 60.
		CGRect r=new CGRect((1-scale)/2*w,(1-scale)/2*h,scale*w,scale*h);
		context.DrawImage(new CGRect((1-scale)/2*w,(1-scale)/2*h,scale*w,scale*h),img.CGImage);
		return UIImage.FromImage (context.ToImage ());
	}
}

public static UIImage colored_image(CGSize size,UIImage img,float scale) {
	int w=(int)size.Width, h=(int)size.Height;

	using (var cs = CGColorSpace.CreateDeviceRGB ())
	using (var context = new CGBitmapContext (IntPtr.Zero, w, h, 8, w * 4, cs, CGImageAlphaInfo.PremultipliedLast)) {
		
		CGRect r=new CGRect(0,0,w,h);
		
		context.DrawImage(r,img.CGImage);
		// After clipping to the image's own alpha, the fill below tints only the image's shape
		// light blue.
		context.ClipToMask(r,img.CGImage);
		
		context.AddRect(r);
		context.SetFillColor(0.2509804f, 0.627451f, 1,1f);
		context.DrawPath(CGPathDrawingMode.Fill);

		return UIImage.FromImage (context.ToImage ());
	}
}

}

}
