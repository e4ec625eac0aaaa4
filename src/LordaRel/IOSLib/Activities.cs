/*
 * Keeps a static, in-memory list of activities, each a saved map view with its scale, location,
 * layer settings and chart. The list is loaded from a file under the app data path that holds one
 * JSON record per line, and built-in defaults are used when that file is absent. init must run
 * before anything else, since it sets the file path and creates the list. Records are decoded
 * lazily in activity_find and encoded lazily in activities_persist. switch_activity pushes the
 * chosen activity's view, layers and chart into TouchMove, SceneController and ChartTableSelectX,
 * records it as current and rewrites the file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using SharpCompress.Common;
using Newtonsoft.Json;
using OBLADOR;

namespace LordaRel.IOSLib
{
	//
	//
	//
	public class Activities 
	{
		//
		static List<Activity>	activities;
		/// <summary>
		/// Path of the activities file. It is set only by init, so every other method assumes init
		/// has already run.
		/// </summary>
		static string			fname;

		public Activities ()
		{
		}	

		public static void init() 
		{
			fname = MainSpace.App.data_path + "/Library/activities.json";
			// The list must exist before recovery, because both default_activities and the file
			// reader add to it.
			activities = new List<Activity>();
			activities_recover();
		}

		//
		// One JSON encoded activity per line
		//
		public static void activities_recover()
		{
			// With no file, the seven built-in activities are added instead. They are not written
			// to disk until the next activities_persist call.
			if (!File.Exists(fname)) {
				default_activities();
			}	else {
				TextReader tr = new StreamReader(fname);
				int lines = 0;
				string line;
				// Each nonempty line becomes one Activity, and blank lines are skipped, so a
				// trailing newline adds nothing. The raw text goes to the Activity constructor,
				// and the named fields are filled only when activity_find decodes it.
				while ((line = tr.ReadLine()) != null) {
					Log.imsg("ACTIVITIES READ:{0}", line);
					if (line.Length == 0)
						continue;
					activities.Add(new Activity(line));
				}
				tr.Close();
			}	
		}
		
		public static void activities_persist()
		{
			// The list is written to a sibling file, which then replaces the old one. If writing
			// throws, the previous file is left as it was.
			string fnew = fname + "_new";
			try {
				TextWriter tw = new StreamWriter(fnew);
				foreach (Activity activity in activities) {
					// Unencoded activities, such as the defaults, are serialized now. Already
					// encoded ones are written from json_cache as is, so any field changed after
					// encoding is saved only if encoded is cleared.
					if (!activity.encoded) 
						activity_encode(activity);
					tw.WriteLine(activity.json_cache);
				}
				tw.Close();
				// File.Delete does not throw when the file is missing, so the very first save also
				// succeeds.
				File.Delete(fname);
				File.Move(fnew, fname);
			} catch (Exception) {
			}
		}

		//
		//	a = SERIALIZED to json_cache
		//
		public static void activity_encode(Activity a)
		{
			a.json_cache = JsonConvert.SerializeObject(a);
			// Marking the activity as encoded lets activities_persist reuse json_cache instead of
			// serializing again.
			a.encoded = true;
		}
	
		//
		//	a = DESERIALIZED to this activity from json_cache
		//
		public static void activity_decode(Activity a)
		{
			Activity t;
			try {
				// The JSON is deserialized into a temporary object and its fields are copied onto
				// a. This keeps a as the same instance, so references to it held elsewhere stay
				// valid.
				t = JsonConvert.DeserializeObject<Activity>(a.json_cache);
				a.displayName = t.displayName;
				a.comment = t.comment;
				a.location = t.location;
				a.scale = t.scale;
				a.showChart = t.showChart;
				a.chart = t.chart;
				a.showUnderlay = t.showUnderlay;
				a.underlayType = t.underlayType;
				a.underlayTileSource = t.underlayTileSource;
				a.showOverlay = t.showOverlay;
				a.overlayType = t.overlayType;
				a.overlayTileSource = t.overlayTileSource;
				a.decoded = true;
			} catch (Exception e) {
				// On failure, decoded stays false, so the next activity_find retries, and a keeps
				// its earlier field values.
				Log.imsg("Activity decode failed {0}",e);
			}
		}

		//
		//	Add some intitial Activities to get juices going....		
		//
		public static void default_activities() 
		{
			// One variable is reused for every default; each Add stores the current reference
			// before a is reassigned.
			Activity a;
			//
			a = new Activity("Coastal Nav", "comment");
			a.set_location(6.85f, new LLPointD(-35.875, 175.02666666666667));
			a.set_layers(true, "nz52.kap", false, 5, 1, false, 0, 0);
			activities.Add(a);

			a = new Activity("Enter Harbour", "comment");
			a.set_location(32.0f, new LLPointD(-35.85166666666667, 174.525));
			a.set_layers(true, "nz5214.kap", true, 5, 1, false, 0, 0);
			activities.Add(a);

			a = new Activity("NZ Weather", "comment");
			a.set_location(1.38f, new LLPointD(-35.85166666666667, 174.525));
			a.set_layers(false, "", true, 5, 1, true, 6, 0);
			activities.Add(a);

			a = new Activity("Fishing", "comment");
			a.set_location(26.6f, new LLPointD(-35.895, 174.745));
			a.set_layers(true, "nz5219.kap", true, 5, 1, false, 0, 0);
			activities.Add(a);

			a = new Activity("Man Overboard!", "comment");
			a.set_location(8.0f, new LLPointD(-35.895, 174.745));
			a.set_layers(true, "", true, 5, 1, false, 0, 0);
			activities.Add(a);

			a = new Activity("Research PNW", "comment");
			a.set_location(1.56f, new LLPointD(52.0, -133.0));
			a.set_layers(true, null, true, 5, 1, false, 0, 0);
			activities.Add(a);

			a = new Activity("Palmy Hiking", "comment");
			a.set_location(30.8f, new LLPointD(-40.446666666666665, 175.62666666666667));
			a.set_layers(false, "", true, 5, 4, false, 0, 0);
			activities.Add(a);
		}
	
		//
		//
		//	EXTERN API
		//
		//
		public static int activity_count()
		{
			return activities.Count;
		}

		//
		//
		//
		public static Activity activity_find(int i)
		{
			// i must be between 0 and Count-1, because the List indexer throws otherwise.
			Activity a = activities[i];
			if (!a.decoded) 
				activity_decode(a);
			return a;
		}
		/// <summary>
		/// Index of the current activity. -1 means none is selected. It is not saved, so it is -1
		/// again after init.
		/// </summary>
		private static int cur = -1;
		
		//
		//
		//
		public static int activity_cur()
		{
			return cur;		
		}	

		public static string activity_curname()
		{
			// Returns "None" for -1 or for any index past the end of the list.
			return (cur < 0 || cur > activities.Count-1) ? "None" : activities[cur].displayName;		
		}	

		public static void switch_activity(int i)
		{
			// Choosing the activity that is already current does nothing, and does not persist
			// either.
			if (i == cur)
				return;
			Activity activity = activities[i];
			// A scale of 0 leaves the camera where it is. Every default activity has a nonzero
			// scale, so each of them moves the view.
			if (activity.scale != 0.0) {
				TouchMove.instance.reinit(activity.scale, activity.location);
				Log.imsg("RESTORE: {0} as scale={1} at [{2},{3}]",
					activity.displayName, activity.scale, activity.location.lat, activity.location.lon);
			}
			// underlay
			SceneController.showUnderlay      = activity.showUnderlay;
			// Layer types are stored as ints and cast back to LAYER_TYPE here.
			SceneController.underlayType      = (LAYER_TYPE)activity.underlayType;
			SceneController.underlayTileSource= activity.underlayTileSource;
			// overlay
			SceneController.showOverlay       = activity.showOverlay;
			SceneController.overlayType       = (LAYER_TYPE)activity.overlayType;
			SceneController.overlayTileSource = activity.overlayTileSource;
			// layers
			SceneController.trigger_relayer();
			SceneController.trigger_reembelish();
			// chart
			SceneController.showChart = activity.showChart;
			// A null chart leaves the current chart selection unchanged.
			if (activity.chart != null)
				ChartTableSelectX.instance.public_chart_select(activity.chart);

			//
			cur = i;
			// cur is updated before persisting, so the file is rewritten on every real switch.
			activities_persist();
		}
	}
}
