// Stand-in for CoreGraphics' CGColor (iOS): an RGBA colour.
using System;

namespace CoreGraphics
{
	public partial class CGColor : IDisposable
	{
		public void Dispose ()
		{
		}
	}
}
