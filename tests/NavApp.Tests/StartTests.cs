using System;
using iOSHost;
using SkiaSharp;
using Xunit;

namespace NavApp.Tests
{
	[Collection ("app")]
	public class StartTests
	{
		// share of the frame's pixels that are coloured (the clear colour and the sprites are grey)
		internal static double coloured ()
		{
			return share (c => Math.Abs (c.Red - c.Green) + Math.Abs (c.Green - c.Blue) > 30);
		}

		// share of the frame's pixels of a kind
		internal static double share (Func<SKColor, bool> kind)
		{
			using (SKBitmap frame = RunningApp.shot ()) {
				int n = 0, all = 0;
				for (int y = 0; y < frame.Height; y += 8)
					for (int x = 0; x < frame.Width; x += 8, all++)
						if (kind (frame.GetPixel (x, y)))
							n++;
				return (double)n / all;
			}
		}

		// The program starts, its GL view presents frames at the
		// display link's rate, and they show the globe of the default underlay's map tiles.
		[Fact]
		public void the_program_starts_and_draws_the_globe ()
		{
			Assert.Contains ("SceneViewGL (0,-128,1024,1024)", Host.Command ("views"));
			RunningApp.until (() => coloured () > 0.05, "the globe's tiles in a frame");
		}
	}
}
