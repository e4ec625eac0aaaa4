// Stand-in for ObjCRuntime's MonoPInvokeCallbackAttribute (Xamarin.iOS): marks a static method that native code calls back.
using System;

namespace ObjCRuntime
{
	[AttributeUsage (AttributeTargets.Method)]
	public partial class MonoPInvokeCallbackAttribute : Attribute
	{
		public MonoPInvokeCallbackAttribute (Type t) { DelegateType = t; }
		public Type DelegateType { get; set; }
	}
}
