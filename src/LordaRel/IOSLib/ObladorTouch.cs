/*
 * Runs a worker thread with its own GL context in the main context's share group. The worker
 * initialises embellishment, geography and charting, then cycles through phases that compute and
 * process updates against the latest screen orientation. The main thread publishes that
 * orientation through record_orientation. It collects queued ChangeRequests with changes_fetch and
 * calls each one's change_apply to add or remove drawables on the SceneController. Before its main
 * loop the worker hands server start-up and two downloads of fleet marks to XP.MThread.Decouple.
 * GLTexture builds GL textures from images, resource files, atlases or existing ids, and can route
 * tile images into a common mesh instead of uploading them.
 */
using System;
using System.Threading;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Globalization;

using OpenTK;
using OpenTK.Graphics.ES20;
using OpenGLES;
using CoreGraphics;
using CoreLocation;
using Foundation;
using UIKit;

using LordaRel.CS;
using LordaRel.XP;
using OBLADOR;
using FenneRo;
using FenneRo.Extensions;

namespace LordaRel.IOSLib
{
	// Orientation - used by the main thread to transmit current screen orientation to
	// the background worker ...
	public class Orientation {
		/// <summary>
		/// Chooses how populate finds the centre: from screen_center when true, from position2D
		/// when false; it also picks the numerator for the region half-width.
		/// </summary>
		public bool spherical;
		public Quaterniond orientation;
		public double tilt;
		public Vector2d position2D;
		public double display_scale;
		/// <summary>
		/// Surface point under the middle of the screen, from TouchMove.instance.intersect_surface
		/// at construction time, so it reflects the view as it was when the object was built.
		/// </summary>
		public Vector3d screen_center;

		/// <summary>
		/// clon, clat, center_llpoint, approx_llregion and screen_resolution stay at default values
		/// until populate runs.
		/// </summary>
		public double clon;
		public double clat;
		public LLPointD center_llpoint;
		public LLRegion approx_llregion;
		public double screen_resolution;

		public Orientation(bool spherical, Quaterniond orientation, double tilt,	Vector2d position2D, double display_scale, double eye_height) {
			this.spherical = spherical;
			this.orientation = orientation;
			this.tilt = tilt;
			this.position2D = position2D;

			this.display_scale = display_scale;

			screen_center = TouchMove.instance.intersect_surface(SceneController.ScreenSize() * 0.5f);
		}
		/// <summary>
		/// Fills the geographic fields from the captured view. Half-width dd is 50/display_scale on
		/// the sphere or 40/display_scale when flat, capped at 80, then widened by 1.2. Example:
		/// spherical with display_scale 0.5 gives 100, capped to 80, so 96 degrees each way; flat
		/// with display_scale 1 gives 48.
		/// </summary>
		public void populate() {
			LLPointD llpoint;
			if (spherical) {
				llpoint = SceneController.geometric3D_to_ll(screen_center);
			} else {
				llpoint = SceneController.geometric2D_to_ll(position2D);
			}
			clon = llpoint.lon;
			clat = llpoint.lat;
			// LLPointD is built latitude first, so clat goes before clon here and in the LLRegion
			// bounds below.
			center_llpoint = new LLPointD(clat, clon);

			double dd = 0;
			if (spherical) {
				dd = 50 / display_scale;
				if (dd > 80) {
					dd = 80;
				}
			} else {
				dd = 40 / display_scale;
				if (dd > 80) {
					dd = 80;
				}
			}
			dd *= 1.2f;
			approx_llregion = new LLRegion(clat - dd, clat + dd, clon - dd, clon + dd);

			// Reciprocal of the scale, e.g. display_scale 4 gives 0.25.
			screen_resolution = (1 / display_scale);
		}
	}

	/// <summary>
	/// Single worker object that owns the background thread and the change-request queue. Its
	/// constructor registers itself as the queue of Charting, Geography, Embellishment and both
	/// tiled node types before the thread starts, so those modules can call scene_change from the
	/// first moment.
	/// </summary>
	public class Background {
		public static Background instance;
		/// <summary>
		/// Shared by producers on the worker and the consumer calling changes_fetch; every access
		/// takes its monitor.
		/// </summary>
		private static List<ChangeRequest> changeRequests = new List<ChangeRequest>();
		Thread m_thread;
		private EAGLContext glContext;
		/// <summary>
		/// orientation_live is the newest orientation recorded by the main thread; orientation is
		/// the snapshot the worker is using for the current cycle, copied over by
		/// setup_orientation.
		/// </summary>
		public static Orientation orientation_live;
		public static Orientation orientation;
		/// <summary>
		/// The refolio fields are set only by refolio_trigger in this class.
		/// </summary>
		public static bool refolio_triggered;
		public static int refolio_wanted;
		public static string refolio_wanted_chart;
		public static int refolio_current;
		/// <summary>
		/// Becomes true only after all three init calls return.
		/// </summary>
		public bool init_done;

		int start_time;
		bool background_exit = false;

		public int points = 0;
		/// <summary>
		/// Last OBLADOR.Lib.time value at which stats were dumped.
		/// </summary>
		int last = 0;

		public Background () {
			instance = this;

			Charting.queue = this;
			Geography.queue = this;
			Embellishment.queue = this;
			TiledEarthNode.queue = this;
			TiledChartNode.queue = this;
			start_thread ();
		}
		void start_thread () {
			m_thread = new Thread (idle_thread);
			m_thread.Start ();
		}
		bool done = false;

		byte[] big;

		/// <summary>
		/// Body of the worker thread. It polls every millisecond until the main view has created
		/// its context, then creates a context in the same share group and makes it current. This
		/// must happen before the init calls, so any GL objects they create are visible to the
		/// rendering context.
		/// </summary>
		void idle_thread () {
			while (SceneViewGL.g_context == null) {
				Thread.Sleep (1); // wait until parent initialised the shared GL-whatsit
			}
			glContext = new EAGLContext (SceneViewGL.g_context.API, SceneViewGL.g_context.ShareGroup);

			EAGLContext.SetCurrentContext (glContext);
			XP.MThread.Decouple (delegate {
				setup_server ();
				setup_frits ();
				setup_fleet ();
			});
			// Background threads get no autorelease pool of their own, so Objective-C objects
			// created by the init calls are released when this block ends.
			using (new NSAutoreleasePool ()) {
				Embellishment.init ();
				Geography.init ();   // this can call showBusy and take awhile
				Charting.init ();    // this can call showBusy and take awhile
			}
			init_done = true;

			start_time = clib.time ();
			// Phase 1 snapshots the orientation, 2 computes chart updates, 3 processes them until
			// nothing is left, 4 computes geography updates, 5 processes async tiles until nothing
			// is left and returns to 1. The checks are sequential ifs, so one pass can advance
			// through several phases; it stays on 3 or 5 while work remains.
			int phase = 1;

			int loops = 0;
			while (!background_exit) {           // Event loop
				bool ran_something = false;
				int now = OBLADOR.Lib.time ();
				// Stats are dumped at most once per change of OBLADOR.Lib.time, and memory is
				// logged every tenth loop.
				if (now > last) {
					OBLADOR.Perf.stat_dump ();
					last = now;
				}
				if (loops++ % 10 == 0) {
					Dbg.mem_log ();
				}
				TrackingModule.tm_persist_if_dirty ();
				Charting.preprocess_check ();
				using (new NSAutoreleasePool ()) {
					if (phase == 1) {
						// Blocks until the main thread has recorded its first orientation.
						while (orientation_live == null) {
							Thread.Sleep(100);
						}
						// The result is ignored, so a full chart and geography cycle runs even
						// when the orientation object has not changed.
						if (! setup_orientation ()) {
						}
						// A reset requested through reset_processing is cleared here at the start
						// of each cycle.
						processing_reset = false;
						phase++;
					}

					Embellishment.calc_updates();

					if (orientation == null) {
						Thread.Sleep(100);
						continue;
					}

					if (phase == 2) {
						Charting.calc_updates();
						phase++;
					}
					if (phase == 3) {
						ran_something = Charting.process_updates();
						if (!ran_something) {
							phase++;
						}
					}
					if (phase == 4) {
						Geography.calc_updates();
						phase++;
					}
					if (phase == 5) {
						ran_something = Geography.process_async_tiles();
						if (!ran_something) {
							phase = 1; // start again
						}
					}
				}
				// When the last phase run did work, the loop repeats at once; otherwise it sleeps
				// 100 ms. If phase 3 finishes and phase 5 runs in the same pass, only phase 5's
				// result decides.
				if (ran_something) {
					OBLADOR.Log.imsg("MORE PENDING phase={0}", phase);
					showBusy ();  // a safety measure
				} else {
					hideBusy ();
					Thread.Sleep (100);
				}
			}
		}
		public static void showBusy() {
		}
		public static void hideBusy() {
		}
	static public bool processing_reset;
	/// <summary>
	/// Raised by refolio_trigger; the worker lowers it again when it begins the next cycle.
	/// </summary>
	public static void reset_processing() {
			processing_reset = true;
		}
		static int busy_delay = 0;

		/// <summary>
		/// populate runs before the reference is published, so the worker never sees an orientation
		/// whose geographic fields are still unset; swapping the two steps would break that.
		/// </summary>
		public static void record_orientation (Orientation xorientation) {
			xorientation.populate();
			orientation_live = xorientation;
		}
		/// <summary>
		/// Compares references, so it returns true only when a new Orientation object has been
		/// recorded since the last snapshot.
		/// </summary>
		public bool setup_orientation () {
			if (orientation == orientation_live) {
				return false;
			} else {
				orientation = orientation_live;
				return true;
			}
		}
		/// <summary>
		/// Logs tile level, x, y and guid for add or remove requests that carry a TiledEarthMesh.
		/// Other meshes in those requests are skipped silently, and other request types are logged
		/// by type name.
		/// </summary>
		void show_info (ChangeRequest req) {
			RemDrawableReq rem_r = req as RemDrawableReq;
			if (rem_r != null) {
				TiledEarthMesh tem = rem_r.mesh as TiledEarthMesh;
				if (tem == null) {
					return;
				}
				OBLADOR.Log.imsg("CC is DEL={0}/{1}/{2}_{3}", tem.tile_level, tem.tile_x, tem.tile_y, tem.guid);
				return;
			}
			AddDrawableReq add_r = req as AddDrawableReq;
			if (add_r != null) {
				TiledEarthMesh tem = add_r.mesh as TiledEarthMesh;
				if (tem == null) {
					return;
				}
				OBLADOR.Log.imsg("CC is ADD={0}/{1}/{2}_{3}", tem.tile_level, tem.tile_x, tem.tile_y, tem.guid);
				return;
			}
			OBLADOR.Log.imsg("CC unknown Req {0}", req.GetType().ToString());
		}
		public void scene_change (ChangeRequest req) {
			lock (changeRequests) {
				changeRequests.Add (req);
			}
		}
		/// <summary>
		/// Puts the request at the head of the queue, so it is handed out before anything already
		/// waiting.
		/// </summary>
		public void scene_change_first (ChangeRequest req) {
			lock (changeRequests) {
				changeRequests.Insert(0, req);
			}
		}
		public bool changeRequestsAllow = true;
		/// <summary>
		/// Never blocks. It returns null when fetching is disabled, when a producer holds the lock,
		/// or when the queue is empty; the caller simply tries again later. Otherwise it returns a
		/// copy and clears the queue, so each request is handed out once, in queue order.
		/// </summary>
		public List<ChangeRequest> changes_fetch () {
			List<ChangeRequest> requests = null;
			if (changeRequestsAllow && Monitor.TryEnter (changeRequests)) {
				if (changeRequests.Count > 0) {
					requests = new List<ChangeRequest>(changeRequests);
					changeRequests.Clear();
				}
				Monitor.Exit (changeRequests);
			}
			return requests;
		}
		/// <summary>
		/// Starts the local server first, then logs the device and DNS address lists.
		/// </summary>
		void setup_server () {
			stash_svrstart ();
			find_device_ips ();
			find_dns_ips ();
		}
		/// <summary>
		/// Synchronous fetch with a 120-second timeout that returns an empty string when no data
		/// comes back; reason is always set to empty.
		/// </summary>
		string my_web_request (string url, out string reason) {
			reason = "";

			NSUrlResponse response;
			NSError error;
			NSUrlRequest request = new NSUrlRequest (new NSUrl(url), NSUrlRequestCachePolicy.UseProtocolCachePolicy, 120);
			NSData data = NSUrlConnection.SendSynchronousRequest (request, out response, out error);
			if (data == null) {
				return "";
			}
			string str_data = data.ToString ();
			return str_data;
		}
		string find_device_ips (){
			string ip_addresses_raw = OBLADOR.Chatter.ips_raw ();
			FenneRo.clib.imsg ("IPS (RAW): {0} (DEVICE)", ip_addresses_raw);
			return ip_addresses_raw;
		}
		/// <summary>
		/// Publishes a placeholder name and port on a new Chatter before reading
		/// OBLADOR.Chatter.ips.
		/// </summary>
		string find_dns_ips (){
			OBLADOR.Chatter chatter = new OBLADOR.Chatter ();
			chatter.publish ("DUMMY", 1234);
			string ip_addresses = OBLADOR.Chatter.ips ();
			FenneRo.clib.imsg ("IPS: {0} (DNS)", ip_addresses);
			return ip_addresses;
		}
		public static CS.Server stash_server;
		static Action hk;
		/// <summary>
		/// Places the workshop data root in a "cs" folder under the application-data folder. It
		/// registers the explorer and the web modules, gives each of the four stash names its own
		/// StashPlugin, and then starts listening.
		/// </summary>
		void stash_svrstart () {
			string ss = Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData) + "/cs";
			LordaRel.CS.WebWorkshop.data_root = ss;
			LordaRel.CS.WebExplorer.register(MainSpace.App.data_path, XPL.DeviceName ());
			LordaRel.CS.WebSvc.modlist = new WebModule[] { new LordaRel.CS.WebStash(), new LordaRel.CS.WebExplorer(), new LordaRel.CS.WebStatus(), new LordaRel.CS.WebWorkshop(), new LordaRel.CS.WebStatic() };
			foreach (string m in new string[] { "default", "photos", "charts", "stash" })
				WebStash.register_module (m, new StashPlugin ());
			stash_server = new Server();
			stash_server.listen ();
		}
		/// <summary>
		/// stash_stop and both restart methods do nothing if the server was never started.
		/// </summary>
		public static void stash_stop () {
			if (stash_server == null) {
				return;
			}
			stash_server.unlisten ();
		}
		public static void stash_restart () {
			if (stash_server == null) {
				return;
			}
			stash_server.unlisten ();
			stash_server.listen ();
		}
		/// <summary>
		/// Hands the unlisten/listen pair to XP.MThread.Decouple instead of running it inline.
		/// </summary>
		public static void stash_restart_async () {
			if (stash_server == null) {
				return;
			}
			XP.MThread.Decouple (delegate {
				stash_server.unlisten ();
				stash_server.listen ();
			});
		}
		/// <summary>
		/// Reads the bundled ui.txt list, skipping blank lines and '#' lines. Lines ending in '*'
		/// are only logged, and the two api paths go to api_charts. Every other path deletes any
		/// local copy, downloads the raw file and writes it under the web folder. The first empty
		/// response ends the whole pass, so later lines are not processed.
		/// </summary>
		void stash_update () {
			string l = null;
			StreamReader fp_ui = new StreamReader (MainSpace.App.resource ("ui.txt"));
			while ((l = fp_ui.ReadLine ()) != null) {
				string line = l.Trim ();
				if (line.Length == 0 || line.StartsWith ("#")) {
					continue;
				}
				if (line.EndsWith ("*")) {
					OBLADOR.Log.imsg ("Update many: " + line);
				} else if (line == "/charts/api" || line == "/photos/api") {
					OBLADOR.Log.imsg ("Api listing: " + line);
					api_charts (line);
				} else {
					string inname = (clib.work ("oblador/web" + line)); // local .../Documents/oblador/web/...
					if (File.Exists(inname)) {
						File.Delete(inname);
					}

					string web_root = WebHosts.url ("http://192.168.0.100:7777");
					string url = web_root + line + "?raw";
					string reason;
					string data = my_web_request (url, out reason);
					if (data.Length == 0) {
						break;
					}
					clib.createpath (inname);
					FileStream fpw = File.OpenWrite (inname);
					fpw.Write (data.tobyte (), 0, data.tobyte ().Length);
					fpw.Close ();
				}
			}
		}
		/// <summary>
		/// Requests the template path from the local server on Server.port.
		/// </summary>
		void api_charts(string template) {
			string reason;
			string web_root = "http://127.0.0.1:" + Server.port;
			string url = web_root + template;
			string data = my_web_request (url, out reason);
		}

		/// <summary>
		/// "set_12" sets refolio_wanted to 12 and "chart_x" sets refolio_wanted_chart to "x". Any
		/// other string changes neither field but still resets processing and raises
		/// refolio_triggered.
		/// </summary>
		public static void refolio_trigger (string folio_set) {
			OBLADOR.Log.imsg ("refolio_trigger {0}", folio_set);
			reset_processing ();
			if (folio_set.StartsWith("set_")) {
				refolio_wanted = clib.atoi (folio_set.Substring (4));
			} else if (folio_set.StartsWith("chart_")) {
				refolio_wanted_chart = folio_set.Substring (6);
			}
			refolio_triggered = true;
		}
		/// <summary>
		/// Shape of one JSON line in the fleet download; lat and lon stay text until parseLL
		/// converts them.
		/// </summary>
		public class XFerInfo {
			public string date;
			public string time;
			public int position;
			public string team;
			public string lat;
			public string lon;
			public float cog;
			public float sog;
			public float dtf;
			public float dtl;
		}

		/// <summary>
		/// Returns an empty array when the download throws, after logging the exception; reason is
		/// always empty.
		/// </summary>
		public static byte[] get_request(string url, out string reason) {
			byte[] fetched = new byte[0];

			reason = "";
			try {
				using (WebClient response = new WebClient()) {
					fetched = response.DownloadData(url);
				}
			} catch (Exception e) {
				OBLADOR.Log.imsg ("download error: " + e.ToString());
			}
			return fetched;
		}
		/// <summary>
		/// Scrapes one position from a downloaded page with a line-by-line state machine. State 0
		/// looks for the update-title marker. State 1 takes the next line containing ':' and keeps
		/// its last ':'-bearing piece between angle brackets as the date. State 2 takes the
		/// map-link line and keeps its last piece containing '.' but not ".png" as the location.
		/// State 3 ignores the rest. Parse errors on one line are logged and skipped, and a failure
		/// to parse the date or location leaves fleet_update untouched.
		/// </summary>
		public static void setup_frits () {
			try {
				string reason;
				List<MarkInfo> update = new List<MarkInfo>();
				byte[] downloaded = Weather.get_request("https://www.yit.nz/yacht/seafarer",out reason);
				string downloaded_html = Encoding.UTF8.GetString(downloaded, 0, downloaded.Length);
				string[] lines = downloaded_html.Split("\n".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
				int found = 0;
				string frit_date = "";
				string frit_location = "";
				foreach (var line in lines) {
					try {
						switch (found) {
						case 0: // startup
							if (line.Contains("class=\"update-title\"")) {
								found = 1;
							}
							break;
						case 1: // found date
							if (line.Contains(":")) {
								var date = line.Split("<>".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
								string best_i_can_do = "no date match";
								foreach (var item in date) {
									if (item.Contains(":")) {
										best_i_can_do = item;
									}
								}
								frit_date = best_i_can_do;
								found = 2;
							}
							break;
						case 2: // found title
							if (line.Contains("#gmap\">")) {
								var location = line.Split("<>".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
								string best_i_can_do = "no location match";
								foreach (var item in location) {
									if (item.Contains(".") && !item.Contains(".png")) {
										best_i_can_do = item;
									}
								}
								frit_location = best_i_can_do;
								found = 3;
							}
							break;
						}
					} catch (Exception ex) {
						OBLADOR.Log.imsg ("Parse failed {0}", ex.ToString());
					}
				}
				DateTime date_time = Scraper_ParseYitDate (frit_date);
				LLPointD ll_pt = Scraper_ParseYitLocation (frit_location);
				Console.WriteLine("Seafarer:{0} {1},{2} ", date_time, ll_pt.lat, ll_pt.lon);
				// The mark's label shows the scraped time as HH:mm, while its timestamp is the
				// local clib.time at scrape.
				update.Add(new MarkInfo() { timestamp = clib.time(), id = "Seafarer", text = "Seafarer (" + date_time.ToString("HH:mm") + ")", location = ll_pt });
				if (SceneController.gps_disabled) {
				}
				if (update.Count > 0) {
					MarksModel.fleet_update = update;
				}
			} catch (Exception e) {
				OBLADOR.Log.imsg ("Seafarer Scrape failed {0}", e.ToString());
			}
		}

		// load fleet xfer data
		//
		public static void setup_fleet() {
			// One JSON object per line. A line that fails to deserialize or convert is logged and
			// skipped. fleet_update is replaced only when at least one mark was parsed, so a
			// failed download keeps the previous fleet; marks handed on but not yet taken (the
			// seafarer's) go on with the new ones.
			string reason;
			List<MarkInfo> update = new List<MarkInfo>(MarksModel.fleet_update ?? new List<MarkInfo>());
			byte[] downloaded = Weather.get_request("http://fleet.example/locations.json",out reason);
			string downloaded_txt = Encoding.UTF8.GetString(downloaded, 0, downloaded.Length);
			string[] lines = downloaded_txt.Split("\n".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
			foreach (var line in lines) {
				try {
					XFerInfo xfer = Newtonsoft.Json.JsonConvert.DeserializeObject<XFerInfo>(line);
					MarkInfo mark = xfer_reformat(xfer);
					if (mark != null) {
						update.Add(mark);
					}
				} catch (Exception e) {
					OBLADOR.Log.imsg("Recover failed {0}",e.ToString());
				}
			}
			if (update.Count > 0) {
				MarksModel.fleet_update = update;
			}
		}
		/// <summary>
		/// The team is used as both the id and the label prefix. A malformed lat or lon makes
		/// parseLL throw, which setup_fleet catches and logs for that line.
		/// </summary>
		public static MarkInfo xfer_reformat(XFerInfo obj) {
			MarkInfo mark_info = new MarkInfo() {
				timestamp = clib.time(),
				id = obj.team,
				text = obj.team + " (" + obj.time + ")",
				location = new LLPointD(parseLL(obj.lat,"S"),parseLL(obj.lon,"W"))
			};
			return mark_info;
		}

		/// <summary>
		/// Drops the final hemisphere letter, splits degrees at ',' and minutes from seconds at the
		/// apostrophe, and negates for S or W. Example: "12,30'15S" gives "12,30'15", then 12 +
		/// 30/60 + 15/3600 = 12.504, returned as -12.504; "12,30.5'N" gives 12 + 30.5/60 = 12.508.
		/// </summary>
		public static float parseLL(string txt, string neg) {
			float val = 0f;
			string t = txt.Substring(0,txt.Length-1);
			string[] deg_min = t.Split(",".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
			int degrees = int.Parse(deg_min[0]);
			string[] mins_secs = deg_min[1].Split("'".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
			if (mins_secs.Length == 1) {
				float fm = float.Parse(mins_secs[0], CultureInfo.InvariantCulture);
				val = (float)degrees + fm/60.0f;
			} else {
				int mins = int.Parse(mins_secs[0]);
				int secs = int.Parse(mins_secs[1]);
				val = (float)degrees + ((float)mins)/60.0f + ((float)secs)/3600.0f;
			}
			if (txt.EndsWith("S") || txt.EndsWith("W")) {
				val *= -1;
			}
			return val;
		}
		/// <summary>
		/// Removes the zone word so the rest matches the exact format. The null provider means day
		/// and month names are read in the current culture; a mismatch throws FormatException,
		/// caught by setup_frits.
		/// </summary>
		public static DateTime Scraper_ParseYitDate(string date_time) {
			// Thu May 26 13:41:54 NZST 2016
			string[] timey = date_time.Split(" :".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
			date_time = date_time.Replace(" NZST","");
			const string dateFormat = "ddd MMM dd H:mm:ss yyyy";
			DateTime date_parts = DateTime.ParseExact(date_time, dateFormat, null);
			return date_parts;
		}
		/// <summary>
		/// Expects at least four space-separated tokens: latitude degrees, latitude minutes with N
		/// or S, longitude degrees, longitude minutes with E or W. Example: "12 30.0S 45 15.0E"
		/// gives lat -12.5 and lon 45.25. Fewer tokens throw IndexOutOfRangeException.
		/// </summary>
		public static LLPointD Scraper_ParseYitLocation(string location) {
			float lat = 0;
			float lon = 0;
			string[] ll = location.Split(" ".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
			if (ll [1].Contains ("S")) {
				string deg = ll [1].Replace ("S", "");
				lat = -(int.Parse (ll [0])+float.Parse (deg, CultureInfo.InvariantCulture)/60);
			} else {
				string deg = ll [1].Replace ("N", "");
				lat = int.Parse (ll [0])+float.Parse (deg, CultureInfo.InvariantCulture)/60;
			}
			if (ll [3].Contains ("W")) {
				string deg = ll [3].Replace ("W", "");
				lon = -(int.Parse (ll [2])+float.Parse (deg, CultureInfo.InvariantCulture)/60);
			} else {
				string deg = ll [3].Replace ("E", "");
				lon = int.Parse (ll [2])+float.Parse (deg, CultureInfo.InvariantCulture)/60;
			}
			LLPointD double_lat_lon = new LLPointD (lat,lon);
			return double_lat_lon;
		}
	}
	//
	// There is a mesh owned by one thread, like the tiles,
	// these requests let the other thread switch one of those
	// meshes in or out, without ownership transfer

	public class ChangeRequest {
		public ChangeRequest() {
		}
		/// <summary>
		/// The base applies nothing, so AddTextureReq and RemTextureReq have no effect when
		/// applied.
		/// </summary>
		public virtual void change_apply (SceneController controller) {
		}
	}

	public class AddDrawableReq : ChangeRequest {
		public GLMesh mesh;
		public MMesh mmesh;
		public MAtlas matlas;
		/// <summary>
		/// Each constructor fills one of the three payloads; only the GLMesh form calls
		/// GLRenderer.Flush on the constructing thread.
		/// </summary>
		public AddDrawableReq (GLMesh mesh) {
			GLRenderer.Flush();
			this.mesh = mesh;
		}
		public AddDrawableReq (MMesh mmesh) {
			this.mmesh = mmesh;
		}
		public AddDrawableReq (MAtlas matlas) {
			this.matlas = matlas;
		}
		/// <summary>
		/// Runs on the thread that applies requests. A single mesh is added, uploaded and then
		/// shrunk; each mesh of an MMesh is added and uploaded without shrinking; an atlas is only
		/// added.
		/// </summary>
		public override void change_apply (SceneController controller) {
			if (mesh != null) {
				controller.add_drawable (mesh);
				mesh.mesh_upload (false);
				mesh.shrink();
			}
			if (mmesh != null) {
				foreach (GLMesh m in mmesh.meshes) {
					controller.add_drawable(m);
					m.mesh_upload(false);
				}
			}
			if (matlas != null) {
				controller.add_drawable (matlas);
			}

		}
	}

	public class RemDrawableReq : ChangeRequest {
		public GLMesh mesh;
		public MMesh mmesh;
		public RemDrawableReq (GLMesh mesh) {
			this.mesh = mesh;
		}
		public RemDrawableReq (MMesh mmesh) {
			this.mmesh = mmesh;
		}
		/// <summary>
		/// Only detaches the drawables from the controller; no GL resources are released here.
		/// </summary>
		public override void change_apply (SceneController controller) {
			if (mesh != null) {
				controller.rem_drawable (mesh);
			}
			if (mmesh != null) {
				foreach(GLMesh m in mmesh.meshes) {
					controller.rem_drawable (m);
				}
			}
		}
	}
	public class OrderFrontReq : ChangeRequest {
		public String chart;
		public OrderFrontReq (String chart) {
			this.chart = chart;
		}
		/// <summary>
		/// Passes the chart name to the view's chart layer to bring it to the front.
		/// </summary>
		public override void change_apply (SceneController controller) {
			controller.view.chart_layer.order_front (chart);
		}
	}

	public class AddTextureReq : ChangeRequest {
		public AddTextureReq() {
		}
	}
	public class RemTextureReq : ChangeRequest {
		public RemTextureReq() {
		}
	}
	// XxxChangeReq -- example as if we need ordinary updates
	public class XxxChangeReq : ChangeRequest {
		public int new_count = 0; // example as if we have some ordinary data to transfer
		public XxxChangeReq () {
		}
		public override void change_apply (SceneController controller) {
			base.change_apply (controller);
		}
	}
	/// <summary>
	/// Wraps a GL texture name. It is created from a file, a UIImage, an XImage, an atlas or an
	/// existing id.
	/// </summary>
	public class GLTexture {
		public uint texture;
		string filename;		
		public TexAtlas atlas;
		public TexAtlasId ae;
		public OffsetCoord oc;
		bool test = false;
		/// <summary>
		/// Set only by the id constructor.
		/// </summary>
		public bool never_remove;
		bool is_tile;

		public GLTexture(string inFilename) {
			init (null, null, inFilename);
		}
		public GLTexture(UIImage img, bool test, bool is_tile) {
			this.test = test;
			this.is_tile = is_tile;
			init (null, img, null);
		}
		/// <summary>
		/// Passes test false, and is_tile keeps its default of false.
		/// </summary>
		public GLTexture(UIImage img) : this(img, false) {
		}
		public GLTexture(UIImage img, bool test) {
			this.test = test;
			init (null, img, null);
		}
		public GLTexture(XP.XImage img, bool test) {
			this.test = test;
			init (null, img.image, null);
		}
		// more specific constructors
		public GLTexture(TexAtlas atlas) {
			test = test;
			this.atlas = atlas;
			texture = atlas.texture;
		}
		public GLTexture (uint id) {
			never_remove = true;
			texture = id;
		}
		public void hack_tex (uint id) {
			texture = id;
		}
		public uint hack_get_tex () {
			return texture;
		}
		/// <summary>
		/// With test set it returns before any GL work, leaving texture at 0. The atlas branch
		/// places the image in a new TexAtlasId and reuses that atlas texture.
		/// </summary>
		public void init (TexAtlas atlas, UIImage image, string inFilename) {
			if (test) {
				return;
			}
			this.atlas = atlas;
			filename = inFilename;

			if (atlas != null && image != null) {
				ae = new TexAtlasId (atlas);
				ae.init ();
				oc = ae.set_img (image);
				texture = ae.texture;
			} else {
				// Clamp-to-edge wrapping with linear filtering and no mipmaps is what OpenGL ES
				// 2.0 requires for non-power-of-two textures to sample correctly.
				OpenTK.Graphics.ES20.GL.Enable (OpenTK.Graphics.ES20.EnableCap.Blend);

				OpenTK.Graphics.ES20.GL.GenTextures (1, out  texture); // was 'glGenTextures (1, &texture);'
				OpenTK.Graphics.ES20.GL.BindTexture (OpenTK.Graphics.ES20.TextureTarget.Texture2D, texture); //was 'glBindTexture (GL_TEXTURE_2D, texture);'
				OpenTK.Graphics.ES20.GL.TexParameter (OpenTK.Graphics.ES20.TextureTarget.Texture2D, OpenTK.Graphics.ES20.TextureParameterName.TextureWrapS, (int)OpenTK.Graphics.ES20.All.ClampToEdge);
				OpenTK.Graphics.ES20.GL.TexParameter (OpenTK.Graphics.ES20.TextureTarget.Texture2D, OpenTK.Graphics.ES20.TextureParameterName.TextureWrapT, (int)OpenTK.Graphics.ES20.All.ClampToEdge);
				OpenTK.Graphics.ES20.GL.TexParameter (OpenTK.Graphics.ES20.TextureTarget.Texture2D, OpenTK.Graphics.ES20.TextureParameterName.TextureMinFilter, (int)OpenTK.Graphics.ES20.All.Linear);
				OpenTK.Graphics.ES20.GL.TexParameter (OpenTK.Graphics.ES20.TextureTarget.Texture2D, OpenTK.Graphics.ES20.TextureParameterName.TextureMagFilter, (int)OpenTK.Graphics.ES20.All.Linear);

				bool from_file_as_well = false;
				// Resolves the file as a bundle resource. If it is missing or unreadable, init
				// returns with a generated but empty texture.
				if (image == null) {
					if (inFilename == null) {
						return;
					}
					string path = XEnv.PathForResource (filename, null);
					image = UIImage.LoadFromData (NSData.FromFile (path));
					if (image == null) {
						return;
					}
					from_file_as_well = true;
				}

				int w = (int)image.CGImage.Width;
				int h = (int)image.CGImage.Height;
				CGColorSpace colorSpace = CGColorSpace.CreateDeviceRGB ();
				// Four bytes per pixel, so a 256x256 image needs 262144 bytes. Premultiplied-last
				// with 32-bit big-endian order lays the bytes out as R, G, B, A, which matches the
				// Rgba/UnsignedByte upload.
				byte[] imageData = new byte[h * w * 4];
				CGContext img_ctx = new CGBitmapContext (imageData, (nint)w, (nint)h, (nint)8, (nint)(4 * w), colorSpace, CGBitmapFlags.PremultipliedLast | CGBitmapFlags.ByteOrder32Big);
				colorSpace.Dispose ();
				CGImage imageRef = image.CGImage;

				if (!want_common() && !test) {
					img_ctx.DrawImage (new CGRect (0,0, w,h), imageRef);
					// Images loaded from a file are re-read from that path by OBLADOR.XImage for
					// the upload; other images upload the pixels just drawn into the bitmap
					// context.
					if (from_file_as_well) {
						byte[] clean_upload;
						OBLADOR.XImage.GetImagaDataFromPath (XEnv.PathForResource (filename, null), out clean_upload, h, w);
						// specify a 2D texture image, providing the a pointer to the image data in memory
						GL.TexImage2D<byte> (OpenTK.Graphics.ES20.TextureTarget.Texture2D, 0, OpenTK.Graphics.ES20.PixelInternalFormat.Rgba, w, h, 0, OpenTK.Graphics.ES20.PixelFormat.Rgba, OpenTK.Graphics.ES20.PixelType.UnsignedByte,  clean_upload);						
					} else {
						// specify a 2D texture image, providing the a pointer to the image data in memory
						GL.TexImage2D<byte> (OpenTK.Graphics.ES20.TextureTarget.Texture2D, 0, OpenTK.Graphics.ES20.PixelInternalFormat.Rgba, w, h, 0, OpenTK.Graphics.ES20.PixelFormat.Rgba, OpenTK.Graphics.ES20.PixelType.UnsignedByte,  imageData);
					}
				}
				// Tile textures with apply_common set skip the direct upload and add their image
				// to the scene's common mesh, unless CommonMesh.too_many reports the limit has
				// been reached.
				if (want_common() && !CommonMesh.too_many("gl upload")) {
					CommonMesh cm = SceneController.instance.common_mesh;
					cm.add_image(image);
				}
				img_ctx.Dispose ();
			}
		}
		bool want_common() {
			bool result = is_tile && SceneController.apply_common;
			return result;
		}
		public static void UseDefaultTexture() {
			GL.BindTexture (OpenTK.Graphics.ES20.TextureTarget.Texture2D, 0);
		}
		/// <summary>
		/// Textures backed by an atlas entry bind nothing here.
		/// </summary>
		public void Use() {
			if (ae != null) {
			} else {
				GL.BindTexture (OpenTK.Graphics.ES20.TextureTarget.Texture2D, texture);
			}
		}

		public uint glid() {
			return texture;
		}
		/// <summary>
		/// Deletes the GL name, but texture still holds the old id afterwards.
		/// </summary>
		public void gl_done() {
			GL.DeleteTexture(texture);
		}
	}

	public class FrameInfo
	{
		public GLShader program;

		public int oglVersion;

		public FrameInfo (GLShader program) {
			this.program = program;
		}
	}


	public class BSBImage
	{
		/// <summary>
		/// Header fields and 256-entry colour tables; nothing in this class reads or writes them.
		/// </summary>
		private char depth, num_colors;
		private float version;
		private int width, height;
		private double xresolution,yresolution;
		private byte[] red = new byte[256], green = new byte[256], blue = new byte[256];
	}

	public class BSB
	{
		[System.Runtime.InteropServices.DllImport ("__Internal")]
		static extern int forty_two (); // short cut to enable mono or clang call detection via C#

		[System.Runtime.InteropServices.DllImport ("__Internal")]
		static extern int forty_seven (); // stub to fake reading bitmap parameters into BSBImage

		public BSB () {
		}
		public static void log_call() {
		}
		/// <summary>
		/// Every bsb_ method returns 1 without touching its arguments, except that bsb_compress_row
		/// hands back a one-byte buffer.
		/// </summary>
		public static int bsb_get_header_size () {
			return 1;
		}
		public static int bsb_open_header (string filename, BSBImage p) {
			return 1;
		}
		public static int bsb_seek_to_row(BSBImage p, int row) {
			return 1;
		}
		public static int bsb_read_row (BSBImage p, byte[] buf) {
			return 1;
		}
		public static int bsb_compress_row (BSBImage p, int row, ref  byte pixel, out byte[] buf) {
			buf = new byte[1];
			return 1;
		}
		public static int bsb_write_index (int height, int[] index) {
			return 1;
		}
		public static int bsb_close (BSBImage p) {
			return 1;
		}
	}

	public class HUD {
		List<GLMesh> drawables; // really a HUD
		MOldButton button1, button2;
		/// <summary>
		/// Builds two buttons with fixed frames and image names; drawables starts empty.
		/// </summary>
		public HUD() {
			drawables = new List<GLMesh>();

			button1 = new MOldButton(new CGRect(50, 50, 100, 100), "grid256.png");
			button2 = new MOldButton(new CGRect(250, 250, 100, 100), "earth.png");
		}
		/// <summary>
		/// Returns the live list, not a copy.
		/// </summary>
		public List<GLMesh> fetch_drawables () {
			return drawables;
		}
	}
	/// <summary>
	/// MOldView.
	/// </summary>
	public class MOldView {
		// implements a browser's DIV
		private CGRect Frame;
		private Color BackgroundColor;

		private List<MOldView> sub_views = new List<MOldView> ();
		/// <summary>
		/// Stores the frame; sub_views starts empty and is not filled here.
		/// </summary>
		public MOldView (CGRect frame) {
			Frame = frame;
		}
	}
	/// <summary>
	/// MOldSlider.
	/// </summary>
	public class MOldSlider : MOldView {
		// implements a browser's DIV

		public MOldSlider (CGRect frame, string fname) : base(frame) {
		}
	}
}
