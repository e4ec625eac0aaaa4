// Stand-in for Foundation's NSValue (iOS), its CoreAnimation part: a boxed CATransform3D.
using CoreAnimation;

namespace Foundation
{
	public partial class NSValue
	{
		public static NSValue FromCATransform3D (CATransform3D transform) { return new NSValue { host_value = transform }; }
		public CATransform3D CATransform3DValue { get { return host_value is CATransform3D t ? t : new CATransform3D (); } }
	}
}
