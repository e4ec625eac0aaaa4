// Stand-in for Foundation's NSValue and NSNumber (iOS): boxed points, rectangles and numbers.
using System;
using System.Globalization;
using CoreGraphics;

namespace Foundation
{
	public partial class NSValue : NSObject
	{
		internal object host_value;

		public static NSValue FromCGPoint (CGPoint point) { return new NSValue { host_value = point }; }
		public static NSValue FromCGRect (CGRect rect) { return new NSValue { host_value = rect }; }
		public static NSValue FromCGSize (CGSize size) { return new NSValue { host_value = size }; }
		public CGPoint CGPointValue { get { return host_value is CGPoint p ? p : new CGPoint (); } }
		public CGRect CGRectValue { get { return host_value is CGRect r ? r : new CGRect (); } }
		public CGSize CGSizeValue { get { return host_value is CGSize s ? s : new CGSize (); } }
		public override string Description { get { return Convert.ToString (host_value, CultureInfo.InvariantCulture); } }
	}

	public partial class NSNumber : NSValue, IComparable<NSNumber>
	{
		NSNumber (object v) { host_value = v; }
		public NSNumber (double v) : this ((object)v) { }
		public NSNumber (int v) : this ((object)v) { }

		public static NSNumber FromDouble (double v) { return new NSNumber ((object)v); }
		public static NSNumber FromFloat (float v) { return new NSNumber ((object)v); }
		public static NSNumber FromInt32 (int v) { return new NSNumber ((object)v); }
		public static NSNumber FromInt64 (long v) { return new NSNumber ((object)v); }
		public static NSNumber FromBoolean (bool v) { return new NSNumber ((object)v); }
		public static NSNumber FromNFloat (nfloat v) { return new NSNumber ((object)(double)v); }

		public double DoubleValue { get { return Convert.ToDouble (host_value, CultureInfo.InvariantCulture); } }
		public float FloatValue { get { return (float)DoubleValue; } }
		public nfloat NFloatValue { get { return (nfloat)DoubleValue; } }
		public int Int32Value { get { return Convert.ToInt32 (host_value, CultureInfo.InvariantCulture); } }
		public long Int64Value { get { return Convert.ToInt64 (host_value, CultureInfo.InvariantCulture); } }
		public bool BoolValue { get { return Convert.ToBoolean (host_value, CultureInfo.InvariantCulture); } }

		public int CompareTo (NSNumber o) { return DoubleValue.CompareTo (o.DoubleValue); }
		public override bool Equals (object o) { return o is NSNumber n && Equals (n.host_value, host_value); }
		public override int GetHashCode () { return host_value.GetHashCode (); }
	}
}
