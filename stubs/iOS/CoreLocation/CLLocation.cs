// Stand-in for CoreLocation's CLLocation and CLLocationCoordinate2D (iOS): one location fix.
using Foundation;

namespace CoreLocation
{
	public partial class CLLocation : NSObject
	{
		public CLLocation(double latitude, double longitude) : this(new CLLocationCoordinate2D(latitude, longitude), 0, -1, -1)
		{
		}

		internal CLLocation(CLLocationCoordinate2D coordinate, double accuracy, double course, double speed)
		{
			Coordinate = coordinate;
			HorizontalAccuracy = accuracy;
			Course = course;
			Speed = speed;
		}

		public CLLocationCoordinate2D Coordinate { get; private set; }

		// Metres; 0 for a location made in code.
		public double HorizontalAccuracy { get; private set; }

		// Degrees from true north and metres a second, -1 when not known.
		public double Course { get; private set; }
		public double Speed { get; private set; }
	}

	public partial struct CLLocationCoordinate2D
	{
		public double Latitude;
		public double Longitude;

		public CLLocationCoordinate2D(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}
	}
}
