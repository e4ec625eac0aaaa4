// Stand-in for ObjCRuntime's Class (Xamarin.iOS): the handle of a registered class, found by its name.
using System;
using System.Linq;
using System.Reflection;
using Foundation;

namespace ObjCRuntime
{
	public partial class Class
	{
		public Class (string name) { Handle = GetHandle (name); }
		public Class (Type type) { Handle = handle_of (type); }

		public IntPtr Handle { get; private set; }

		// IntPtr.Zero when no class of that name exists
		public static IntPtr GetHandle (string name)
		{
			var t = typeof (NSObject).Assembly.GetTypes ().FirstOrDefault (x => x.Name == name && typeof (NSObject).IsAssignableFrom (x))
				?? UIKit.UIApplication.host_find_class (name);
			return t == null ? IntPtr.Zero : handle_of (t);
		}

		static IntPtr handle_of (Type t) { return t.TypeHandle.Value; }
	}
}
