// Stand-in for CoreGraphics' CGColorSpace (iOS): device RGB, the only colour space drawn here.
using System;

namespace CoreGraphics
{
	public partial class CGColorSpace : IDisposable
	{
		CGColorSpace () { }

		public static CGColorSpace CreateDeviceRGB () { return new CGColorSpace (); }

		public nint Components { get { return 3; } }

		public void Dispose ()
		{
		}
	}
}
