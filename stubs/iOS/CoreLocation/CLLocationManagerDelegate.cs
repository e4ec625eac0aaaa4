// Stand-in for CoreLocation's CLLocationManagerDelegate (iOS): the callbacks a location manager makes.
using Foundation;

namespace CoreLocation
{
	public partial class CLLocationManagerDelegate : NSObject
	{
		public virtual void LocationsUpdated(CLLocationManager manager, CLLocation[] locations)
		{
		}

		public virtual void UpdatedLocation(CLLocationManager manager, CLLocation newLocation, CLLocation oldLocation)
		{
		}

		public virtual void UpdatedHeading(CLLocationManager manager, CLHeading newHeading)
		{
		}
	}
}
