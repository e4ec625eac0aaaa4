// Stand-in for CoreText's CTFont, CTStringAttributes and CTLine (iOS): one line of attributed text, measured and drawn with SkiaSharp.
using System;
using CoreGraphics;
using Foundation;
using SkiaSharp;

namespace CoreText
{
	[Flags]
	public enum CTLineBoundsOptions : ulong { ExcludeTypographicLeading = 1, ExcludeTypographicShifts = 2, UseHangingPunctuation = 4, UseGlyphPathBounds = 8, UseOpticalBounds = 16 }

	public partial class CTFont
	{
		internal readonly SKFont host_font;

		public CTFont (string name, nfloat size)
		{
			var tf = SKTypeface.FromFamilyName (name?.Split ('-') [0]);
			host_font = new SKFont (tf != null && tf.FamilyName == name?.Split ('-') [0] ? tf : SKTypeface.Default, (float)size);
		}
	}

	public partial class CTStringAttributes
	{
		public CTFont Font { get; set; }
		public CGColor ForegroundColor { get; set; }
	}

	public partial class CTLine
	{
		readonly string text;
		readonly SKFont font;
		readonly SKColor color;

		public CTLine (NSAttributedString value)
		{
			text = value.Value;
			var a = value.host_attributes;
			font = a?.Font?.host_font ?? new SKFont (SKTypeface.Default, 12);
			color = a?.ForegroundColor?.host_sk ?? SKColors.Black;
		}

		// from the baseline origin, y up; the glyphs' ink with UseGlyphPathBounds, else advance by ascent and descent
		public CGRect GetBounds (CTLineBoundsOptions options)
		{
			float advance = font.MeasureText (text, out var ink);
			if ((options & CTLineBoundsOptions.UseGlyphPathBounds) != 0)
				return new CGRect (ink.Left, -ink.Bottom, ink.Width, ink.Height);
			var m = font.Metrics;
			return new CGRect (0, m.Descent * -1, advance, m.Descent - m.Ascent);
		}

		// at the context's text position
		public void Draw (CGContext context)
		{
			var p = context.TextPosition;
			context.host_show_text (text, p.X, p.Y, font, color);
		}
	}
}
