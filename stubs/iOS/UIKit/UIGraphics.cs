// Stand-in for UIKit's UIGraphics (iOS): image contexts (a stack a thread) in UIKit's coordinates (origin top left, y down, in points), and rectangle fills.
using System;
using System.Collections.Generic;
using CoreGraphics;
using SkiaSharp;

namespace UIKit
{
	public static partial class UIGraphics
	{
		class image_context
		{
			public CGContext context;
			public nfloat scale;
		}

		[ThreadStatic] static Stack<image_context> stack;

		public static void BeginImageContext (CGSize size) { BeginImageContextWithOptions (size, false, 1); }

		// scale 0 is the screen's
		public static void BeginImageContextWithOptions (CGSize size, bool opaque, nfloat scale)
		{
			if (scale <= 0)
				scale = UIScreen.MainScreen.Scale;
			int w = Math.Max (1, (int)Math.Ceiling ((double)(size.Width * scale))), h = Math.Max (1, (int)Math.Ceiling ((double)(size.Height * scale)));
			var bmp = new SKBitmap (new SKImageInfo (w, h, SKColorType.Rgba8888, SKAlphaType.Premul));
			bmp.Erase (opaque ? SKColors.Black : SKColors.Transparent);
			var ctx = new CGContext (bmp) { host_keep = true };
			ctx.TranslateCTM (0, h);
			ctx.ScaleCTM (1, -1);
			ctx.ScaleCTM (scale, scale);
			(stack ?? (stack = new Stack<image_context> ())).Push (new image_context { context = ctx, scale = scale });
		}

		// null outside an image context: views are not drawn here
		public static CGContext GetCurrentContext ()
		{
			return stack != null && stack.Count > 0 ? stack.Peek ().context : null;
		}

		public static UIImage GetImageFromCurrentImageContext ()
		{
			if (stack == null || stack.Count == 0)
				return null;
			var top = stack.Peek ();
			return UIImage.host_from (top.context.host_snapshot (), top.scale);
		}

		public static void EndImageContext ()
		{
			if (stack != null && stack.Count > 0)
				stack.Pop ().context.host_release ();
		}

		// fills with the fill colour, replacing what is there (blend mode Copy)
		public static void RectFill (CGRect rect) { RectFillUsingBlendMode (rect, CGBlendMode.Copy); }

		public static void RectFillUsingBlendMode (CGRect rect, CGBlendMode blendMode)
		{
			var ctx = GetCurrentContext ();
			if (ctx == null)
				return;
			ctx.SaveState ();
			ctx.SetBlendMode (blendMode);
			ctx.FillRect (rect);
			ctx.RestoreState ();
		}
	}
}
