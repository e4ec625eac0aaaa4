// Stand-in for Foundation's NSValue (iOS): boxed points and rectangles.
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
		public CGPoint CGPointValue { get { return host_value is CGPoint p ? p : new CGPoint (); } }
		public CGRect CGRectValue { get { return host_value is CGRect r ? r : new CGRect (); } }
		public override string Description { get { return Convert.ToString (host_value, CultureInfo.InvariantCulture); } }
	}
}
