// Stand-in for CoreGraphics' CGImage (iOS): an immutable bitmap backed by a SkiaSharp image.
using System;

namespace CoreGraphics
{
	public partial class CGImage : IDisposable
	{
		public void Dispose ()
		{
		}
	}
}
