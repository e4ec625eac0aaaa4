// Stand-in for CoreGraphics' CGContext (iOS): drawing on a SkiaSharp canvas in CoreGraphics' coordinates (origin bottom left, y up), with the graphics state, paths, clipping, images, gradients and text.
using System;
using System.Collections.Generic;
using System.Text;
using SkiaSharp;

namespace CoreGraphics
{
	public enum CGBlendMode { Normal = 0, Clear = 16, Copy = 17 }
	public enum CGPathDrawingMode { Fill, EOFill, Stroke, FillStroke, EOFillStroke }
	public enum CGTextDrawingMode { Fill, Stroke, FillStroke, Invisible }
	public enum CGTextEncoding { FontSpecific, MacRoman }

	public partial class CGContext : IDisposable
	{
		class gstate
		{
			public SKColor fill = SKColors.Black, stroke = SKColors.Black;
			public float line_width = 1;
			public CGBlendMode blend;
			public SKFont font = new SKFont (SKTypeface.Default, 12);
			public CGTextDrawingMode text_mode;
			public bool smooth_fonts = true;
			// ClipToMask: later drawing shows only where this image (drawn in rect under matrix) has alpha
			public SKImage mask;
			public SKRect mask_rect;
			public SKMatrix mask_matrix;
			public gstate copy () { return (gstate)MemberwiseClone (); }
		}

		internal SKBitmap host_bitmap;
		SKCanvas canvas;
		gstate st = new gstate ();
		readonly Stack<gstate> saved = new Stack<gstate> ();
		SKPath path = new SKPath ();	// in device pixels: CoreGraphics maps path points through the CTM when they are added
		static Encoding mac_roman;

		// over the bitmap, with the CTM mapping y up from the bottom row
		internal CGContext (SKBitmap bitmap)
		{
			host_bitmap = bitmap;
			canvas = new SKCanvas (bitmap);
			canvas.SetMatrix (new SKMatrix (1, 0, 0, 0, -1, bitmap.Height, 0, 0, 1));
		}

		internal static SKRect host_rect (CGRect r) { return new SKRect ((float)r.Left, (float)r.Top, (float)r.Right, (float)r.Bottom); }

		// the CTM and the graphics state
		public void TranslateCTM (nfloat tx, nfloat ty) { canvas.Translate ((float)tx, (float)ty); }
		public void ScaleCTM (nfloat sx, nfloat sy) { canvas.Scale ((float)sx, (float)sy); }

		public void SaveState ()
		{
			canvas.Save ();
			saved.Push (st.copy ());
		}

		public void RestoreState ()
		{
			if (saved.Count == 0)
				return;
			canvas.Restore ();
			st = saved.Pop ();
		}

		public void SetFillColor (nfloat red, nfloat green, nfloat blue, nfloat alpha) { st.fill = CGColor.host_color (red, green, blue, alpha); }
		public void SetFillColor (CGColor color) { st.fill = color.host_sk; }
		public void SetStrokeColor (CGColor color) { st.stroke = color.host_sk; }
		public void SetLineWidth (nfloat w) { st.line_width = (float)w; }
		public void SetBlendMode (CGBlendMode mode) { st.blend = mode; }
		public void SetShouldSmoothFonts (bool shouldSmoothFonts) { st.smooth_fonts = shouldSmoothFonts; }

		static SKBlendMode sk_blend (CGBlendMode m)
		{
			switch (m) {
			case CGBlendMode.Clear: return SKBlendMode.Clear;
			case CGBlendMode.Copy: return SKBlendMode.Src;
			default: return SKBlendMode.SrcOver;
			}
		}

		SKPaint paint (SKColor color, bool stroke)
		{
			return new SKPaint {
				Color = color, IsAntialias = true, IsStroke = stroke, StrokeWidth = st.line_width, BlendMode = sk_blend (st.blend)
			};
		}

		// one drawing operation, through the mask when there is one
		void draw (SKPaint p, Action<SKPaint> op)
		{
			if (st.mask == null) {
				op (p);
				return;
			}
			using (var layer_paint = new SKPaint { BlendMode = p.BlendMode }) {
				canvas.SaveLayer (layer_paint);
				p.BlendMode = SKBlendMode.SrcOver;
				op (p);
				var m = canvas.TotalMatrix;
				canvas.SetMatrix (st.mask_matrix);
				using (var mp = new SKPaint { BlendMode = SKBlendMode.DstIn })
					draw_upright (st.mask, st.mask_rect, mp);
				canvas.SetMatrix (m);
				canvas.Restore ();
			}
		}

		// an image's top row at the top (largest y) of rect, as CoreGraphics draws images
		void draw_upright (SKImage image, SKRect r, SKPaint p)
		{
			canvas.Save ();
			canvas.Translate (r.Left, r.Bottom);
			canvas.Scale (1, -1);
			canvas.DrawImage (image, new SKRect (0, 0, r.Width, r.Height), new SKSamplingOptions (SKFilterMode.Linear), p);
			canvas.Restore ();
		}

		// the current path in user space
		SKPath user_path ()
		{
			var up = new SKPath (path);
			if (canvas.TotalMatrix.TryInvert (out var inv))
				up.Transform (inv);
			return up;
		}

		// paths
		public void AddRect (CGRect rect)
		{
			using (var p = new SKPath ()) {
				p.AddRect (host_rect (rect));
				add (p);
			}
		}

		public void AddPath (CGPath path1) { add (path1.host_path); }

		void add (SKPath p)
		{
			using (var d = new SKPath (p)) {
				d.Transform (canvas.TotalMatrix);
				path.AddPath (d);
			}
		}

		public void DrawPath (CGPathDrawingMode mode)
		{
			using (var up = user_path ()) {
				if (mode == CGPathDrawingMode.EOFill || mode == CGPathDrawingMode.EOFillStroke)
					up.FillType = SKPathFillType.EvenOdd;
				if (mode != CGPathDrawingMode.Stroke)
					using (var p = paint (st.fill, false))
						draw (p, q => canvas.DrawPath (up, q));
				if (mode == CGPathDrawingMode.Stroke || mode == CGPathDrawingMode.FillStroke || mode == CGPathDrawingMode.EOFillStroke)
					using (var p = paint (st.stroke, true))
						draw (p, q => canvas.DrawPath (up, q));
			}
			path.Reset ();
		}

		public void FillPath () { DrawPath (CGPathDrawingMode.Fill); }

		// the path becomes the outline of its stroke at the line width
		public void ReplacePathWithStrokedPath ()
		{
			using (var up = user_path ())
			using (var p = paint (st.stroke, true)) {
				var outline = new SKPath ();
				p.GetFillPath (up, outline);
				outline.Transform (canvas.TotalMatrix);
				path.Dispose ();
				path = outline;
			}
		}

		public void FillRect (CGRect rect)
		{
			using (var p = paint (st.fill, false))
				draw (p, q => canvas.DrawRect (host_rect (rect), q));
		}

		public void StrokeRect (CGRect rect)
		{
			using (var p = paint (st.stroke, true))
				draw (p, q => canvas.DrawRect (host_rect (rect), q));
		}

		// clipping
		public void Clip ()
		{
			using (var up = user_path ())
				canvas.ClipPath (up, SKClipOperation.Intersect, true);
			path.Reset ();
		}

		public void ClipToMask (CGRect rect, CGImage mask)
		{
			st.mask = mask.host_image;
			st.mask_rect = host_rect (rect);
			st.mask_matrix = canvas.TotalMatrix;
		}

		// images and gradients
		public void DrawImage (CGRect rect, CGImage image)
		{
			using (var p = new SKPaint { BlendMode = sk_blend (st.blend) })
				draw (p, q => draw_upright (image.host_image, host_rect (rect), q));
		}

		// fills the clip with the gradient along start -> end
		public void DrawLinearGradient (CGGradient gradient, CGPoint startPoint, CGPoint endPoint, CGGradientDrawingOptions options)
		{
			var tile = options == CGGradientDrawingOptions.None ? SKShaderTileMode.Decal : SKShaderTileMode.Clamp;
			using (var shader = SKShader.CreateLinearGradient (new SKPoint ((float)startPoint.X, (float)startPoint.Y), new SKPoint ((float)endPoint.X, (float)endPoint.Y), gradient.host_colors, gradient.host_locations, tile))
			using (var p = new SKPaint { Shader = shader, IsAntialias = true, BlendMode = sk_blend (st.blend) })
				draw (p, q => canvas.DrawPaint (q));
		}

		// text: drawn upright in user space from the baseline at the text position
		public CGPoint TextPosition { get; set; }

		// the named font if the machine has it, else Skia's default typeface (bold when the name says so)
		public void SelectFont (string name, nfloat size, CGTextEncoding textEncoding)
		{
			var style = name != null && name.Contains ("Bold") ? SKFontStyle.Bold : SKFontStyle.Normal;
			var family = name?.Split ('-') [0];
			var tf = SKTypeface.FromFamilyName (family, style);
			if (tf == null || tf.FamilyName != family)
				tf = SKTypeface.FromFamilyName (null, style) ?? SKTypeface.Default;
			st.font = new SKFont (tf, (float)size);
		}

		public void SetTextDrawingMode (CGTextDrawingMode mode) { st.text_mode = mode; }

		public void ShowTextAtPoint (nfloat x, nfloat y, string str) { host_show_text (str, x, y, st.font, st.fill); }

		// bytes in the MacRoman encoding
		public void ShowTextAtPoint (nfloat x, nfloat y, byte [] bytes)
		{
			if (mac_roman == null) {
				Encoding.RegisterProvider (CodePagesEncodingProvider.Instance);
				mac_roman = Encoding.GetEncoding (10000);
			}
			ShowTextAtPoint (x, y, mac_roman.GetString (bytes));
		}

		internal void host_show_text (string str, nfloat x, nfloat y, SKFont font, SKColor fill)
		{
			font.Edging = st.smooth_fonts ? SKFontEdging.SubpixelAntialias : SKFontEdging.Antialias;
			var mode = st.text_mode;
			if (mode != CGTextDrawingMode.Invisible) {
				canvas.Save ();
				canvas.Translate ((float)x, (float)y);
				canvas.Scale (1, -1);
				if (mode != CGTextDrawingMode.Stroke)
					using (var p = paint (fill, false))
						draw (p, q => canvas.DrawText (str, 0, 0, font, q));
				if (mode != CGTextDrawingMode.Fill)
					using (var p = paint (st.stroke, true))
						draw (p, q => canvas.DrawText (str, 0, 0, font, q));
				canvas.Restore ();
			}
			TextPosition = new CGPoint (x + font.MeasureText (str), y);
		}

		// the host's: the pixels as an image
		internal CGImage host_snapshot ()
		{
			canvas.Flush ();
			return new CGImage (SKImage.FromBitmap (host_bitmap));
		}

		// a context of UIGraphics' stack outlives the callers' `using`
		internal bool host_keep;

		public void Dispose ()
		{
			if (host_keep)
				return;
			host_release ();
			GC.SuppressFinalize (this);
		}

		internal virtual void host_release ()
		{
			canvas?.Dispose ();
			canvas = null;
			host_bitmap?.Dispose ();
			host_bitmap = null;
		}
	}
}
