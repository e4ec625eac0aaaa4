// Stand-in for Foundation's NSAutoreleasePool (iOS): a scope for native objects; .NET's collector frees them here.
using System;

namespace Foundation
{
	public partial class NSAutoreleasePool : NSObject
	{
		public NSAutoreleasePool () { }
	}
}
