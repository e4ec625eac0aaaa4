// Stand-in for CoreLocation's CLLocationManager (iOS): a location device fed by the host's `gps` command.
using System;
using System.Collections.Generic;
using Foundation;

namespace CoreLocation
{
	public partial class CLLocationManager : NSObject
	{
		// Managers that are updating their location, in the order they started.
		static List<CLLocationManager> updating = new List<CLLocationManager>();

		CLLocation last;

		public static bool LocationServicesEnabled { get { return true; } }

		// The stand-in device has no magnetometer.
		public static bool HeadingAvailable { get { return false; } }

		public CLLocationManagerDelegate Delegate { get; set; }

		public event EventHandler<CLLocationsUpdatedEventArgs> LocationsUpdated;
		public event EventHandler<CLLocationUpdatedEventArgs> UpdatedLocation;
		public event EventHandler<CLHeadingUpdatedEventArgs> UpdatedHeading;

		// The stand-in user always allows location use.
		public void RequestWhenInUseAuthorization()
		{
		}

		public void StartUpdatingLocation()
		{
			if (!updating.Contains(this))
				updating.Add(this);
		}

		public void StopUpdatingLocation()
		{
			updating.Remove(this);
		}

		public void StartUpdatingHeading()
		{
		}

		/// <summary>
		/// A fix from the device (the host's `gps LAT LON [COURSE SPEED]`, on the main thread; course and
		/// speed are -1 when not known), delivered to every manager that is updating its location.
		/// </summary>
		public static void host_fix(double lat, double lon, double course, double speed)
		{
			// The stand-in device reports its fixes as 5 m accurate.
			var loc = new CLLocation(new CLLocationCoordinate2D(lat, lon), 5, course, speed);
			foreach (var m in updating.ToArray())
				m.deliver(loc);
		}

		void deliver(CLLocation loc)
		{
			var old = last;
			last = loc;
			var d = Delegate;
			if (d != null) {
				// iOS calls the batched form when the delegate implements it, else the old one.
				var batched = d.GetType().GetMethod("LocationsUpdated").DeclaringType != typeof(CLLocationManagerDelegate);
				if (batched)
					d.LocationsUpdated(this, new[] { loc });
				else
					d.UpdatedLocation(this, loc, old);
			}
			if (LocationsUpdated != null)
				LocationsUpdated(this, new CLLocationsUpdatedEventArgs(new[] { loc }));
			else if (UpdatedLocation != null)
				UpdatedLocation(this, new CLLocationUpdatedEventArgs(loc, old));
		}
	}

	public class CLLocationsUpdatedEventArgs : EventArgs
	{
		public CLLocationsUpdatedEventArgs(CLLocation[] locations)
		{
			Locations = locations;
		}

		public CLLocation[] Locations { get; private set; }
	}

	public class CLLocationUpdatedEventArgs : EventArgs
	{
		public CLLocationUpdatedEventArgs(CLLocation newLocation, CLLocation oldLocation)
		{
			NewLocation = newLocation;
			OldLocation = oldLocation;
		}

		public CLLocation NewLocation { get; private set; }
		public CLLocation OldLocation { get; private set; }
	}

	public class CLHeadingUpdatedEventArgs : EventArgs
	{
		public CLHeadingUpdatedEventArgs(CLHeading newHeading)
		{
			NewHeading = newHeading;
		}

		public CLHeading NewHeading { get; private set; }
	}
}
