// Stand-in for CoreGraphics' CGDataProvider (iOS): the bytes behind an image.
using System;

namespace CoreGraphics
{
	public partial class CGDataProvider : IDisposable
	{
		internal readonly byte [] host_bytes;

		public CGDataProvider (byte [] buffer, int offset, int count)
		{
			host_bytes = new byte [count];
			Array.Copy (buffer, offset, host_bytes, 0, count);
		}

		public CGDataProvider (byte [] buffer) : this (buffer, 0, buffer.Length)
		{
		}

		public void Dispose ()
		{
		}
	}
}
