// Stand-in for Foundation's NSObject (iOS): the root object, with a unique handle and main-thread invocation.
using System;
using System.Threading;
using iOSHost;

namespace Foundation
{
	public partial class NSObject : IDisposable, IEquatable<NSObject>
	{
		static long host_next_handle;
		IntPtr handle;

		public NSObject ()
		{
			handle = (IntPtr)Interlocked.Increment (ref host_next_handle);
		}
		public NSObject (IntPtr handle) { this.handle = handle; }

		public IntPtr Handle { get { return handle; } }
		public virtual string Description { get { return GetType ().Name; } }

		public void InvokeOnMainThread (Action action) { MainLoop.invoke (action); }
		public void BeginInvokeOnMainThread (Action action) { MainLoop.post (action); }

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}
		protected virtual void Dispose (bool disposing) { }

		public bool Equals (NSObject o) { return Equals ((object)o); }
		public override string ToString () { return Description; }
	}
}
