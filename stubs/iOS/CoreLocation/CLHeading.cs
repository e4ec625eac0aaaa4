// Stand-in for CoreLocation's CLHeading (iOS): a compass reading (the stand-in device has no compass).
using Foundation;

namespace CoreLocation
{
	public partial class CLHeading : NSObject
	{
	}
}
