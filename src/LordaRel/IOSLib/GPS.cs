/*
 * Wraps CoreLocation so the rest of the app can read one shared position. The constructor saves
 * itself in a static, creates a CLLocationManager, asks for when-in-use permission on newer
 * systems, and sends every location event to static UpdateLocation. UpdateLocation stores the
 * latitude/longitude and horizontal accuracy in static fields and logs them. fetch_location is the
 * read side: it returns the player's or simulator's next point when SceneController asks for it,
 * otherwise the stored fix. In fake mode a one-second timer feeds UpdateLocation from a square
 * walk instead of CoreLocation.
 */
using System.IO;

using CoreLocation;
using Foundation;
using FenneRo;
using OBLADOR;

namespace LordaRel.IOSLib
{
	public class GPS
	{
		/// <summary>
		/// When true, each fix is also appended as one "time|accuracy|lat|lon" line to the file
		/// named by gps_log.
		/// </summary>
		static bool log2 = false;

		/// <summary>
		/// Fake mode: the constructor seeds a fixed position, starts the timer and returns before
		/// lm is created.
		/// </summary>
		static bool fake2 = false;

		public static LLPointD location;

		public static float accuracy;

		CLLocationManager lm;

		static GPS instance = null;

		static System.Timers.Timer fake2_timer = null;
		static int fake2_count = 0;

		public GPS()
		{
			// UpdateLocation is static and reads instance.lm, so the instance must be recorded
			// before any event or timer tick can arrive.
			instance = this;

			if (fake2) {
				location = new LLPointD(-35.9345031716264,174.39654786156);

				accuracy = 10;

				// Elapsed fires every 1000 ms on a thread-pool thread, so UpdateLocation runs off
				// the main thread here.
				fake2_timer = new System.Timers.Timer(1000);
				fake2_timer.Elapsed += (o,e)=> {
					UpdateLocation(fake2_next());
				};
				fake2_timer.Start();
				return;
			}

			lm = new CLLocationManager();

			// The permission request is made only when clib.atoi of the version string gives 8 or
			// more.
			if(clib.atoi(UIKit.UIDevice.CurrentDevice.SystemVersion)>=8)
				lm.RequestWhenInUseAuthorization();

			if (UIKit.UIDevice.CurrentDevice.CheckSystemVersion(6, 0)) {
				// CoreLocation puts the newest fix last in the array, so only that element is
				// used.
				lm.LocationsUpdated += (sender, e) => UpdateLocation(e.Locations[e.Locations.Length - 1]);
			} else {
				// for iOS 5
				lm.UpdatedLocation += (sender, e) => UpdateLocation(e.NewLocation);
			}

			lm.UpdatedHeading += (sender, e) =>
			{
			};

			if(CLLocationManager.LocationServicesEnabled)
				lm.StartUpdatingLocation();
			if(CLLocationManager.HeadingAvailable)
				lm.StartUpdatingHeading();
		}

		static public void UpdateLocation(CLLocation newLocation)
		{
			// lm is never created in fake mode, so that mode is let through explicitly.
			if (instance.lm == null && !fake2)
				return;

			location = new LLPointD(newLocation.Coordinate.Latitude, newLocation.Coordinate.Longitude);
			// HorizontalAccuracy is in metres. Navigation drops fixes where it is over 30.
			accuracy = (float)newLocation.HorizontalAccuracy;

			XP.BugHunt.record("accuracy", "lat={0} lon={1} accuracy={2}",
				newLocation.Coordinate.Latitude,
				newLocation.Coordinate.Longitude,
				newLocation.HorizontalAccuracy);

			Log.imsg("accuracy lat={0} lon={1} accuracy={2}",
				newLocation.Coordinate.Latitude,
				newLocation.Coordinate.Longitude,
				newLocation.HorizontalAccuracy);

			if (log2) {
				string loc = string.Format("{0}|{1}|{2}|{3}\n",
					CoreAnimation.CAAnimation.CurrentMediaTime(),
					newLocation.HorizontalAccuracy,
					newLocation.Coordinate.Latitude,
					newLocation.Coordinate.Longitude);

				File.AppendAllText(gps_log(), loc);
			}
		}

		public static string gps_log()
		{
			return MainSpace.App.stash_root + "/gps_coord_2.dat";
		}


		public static LLPointD fetch_location()
		{
			// Replay is checked before simulation. In both cases accuracy still comes from the
			// static accuracy field.
			if(SceneController.gps_replay)
				return GPSPlayer.NextLocation();
			if(SceneController.gps_simulate)
				return GPSSimulator.NextLocation();
			return location;
			
		}

		public void stop()
		{
			if (lm == null)
				return;
			lm.StopUpdatingLocation();
		}

		#region test code
		
		/// <summary>
		/// Each call offsets the current location by one STEP. fake2_count picks the leg: counts
		/// 1–29 go north, 30–59 east, 60–89 south and 90–119 west, and after that the count goes
		/// back to 0. Starting at -35.9345 latitude, 29 calls move it to about -35.9316.
		/// </summary>
		public CLLocation fake2_next()
		{
			const float STEP = 0.0001f; // 10 m
			const int STEPS = 30;

			CLLocation result = null;

			fake2_count++;

			if (fake2_count < STEPS) {
				result = new CLLocation(location.lat + STEP, location.lon);
			} else if (fake2_count < 2 * STEPS) {
				result = new CLLocation(location.lat, location.lon + STEP);
			} else if (fake2_count < 3 * STEPS) {
				result = new CLLocation(location.lat - STEP, location.lon);
			} else if (fake2_count < 4 * STEPS) {
				result = new CLLocation(location.lat, location.lon - STEP);
			}

			if (fake2_count >= 4 * STEPS) {
				fake2_count = 0;
			}

			return result;
		}
		#endregion

		// Define a class to capture CoreLocation events and data
		public class LocationDelegate : CLLocationManagerDelegate
		{
			public LocationDelegate ()
			{
			}

			public override void UpdatedLocation (CLLocationManager manager, CLLocation newLocation, CLLocation oldLocation)
			{
			}

			public override void LocationsUpdated (CLLocationManager manager, CLLocation[] locations)
			{
			}

			public override void UpdatedHeading (CLLocationManager manager, CLHeading newHeading)
			{
			}
		}
	}
}
