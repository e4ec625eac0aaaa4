// Stand-in for Foundation's NSNumber (iOS): a boxed number.
using System;
using System.Globalization;

namespace Foundation
{
	public partial class NSNumber : NSValue
	{
		NSNumber (object v) { host_value = v; }
		internal NSNumber (double v) : this ((object)v) { }
		internal NSNumber (long v) : this ((object)v) { }
		internal NSNumber (bool v) : this ((object)v) { }

		public static NSNumber FromDouble (double v) { return new NSNumber (v); }

		public double DoubleValue { get { return Convert.ToDouble (host_value, CultureInfo.InvariantCulture); } }

		public override bool Equals (object o) { return o is NSNumber n && Equals (n.host_value, host_value); }
		public override int GetHashCode () { return host_value.GetHashCode (); }
	}
}
