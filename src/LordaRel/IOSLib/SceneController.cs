/*
 * Runs the per-frame loop of the globe and chart view and holds the app-wide static flags that the
 * rest of the UI reads and toggles. The constructor first restores a saved viewer state from a
 * JSON file. Init must then be called to build the controllers, the layered scene view, the touch
 * handlers, the rendering engine and the background worker, in that order. Each DrawScene call
 * advances touch momentum, applies changes queued by the background worker, runs dynamics and
 * animation, and may save the viewer state. It then renders, but only while scene_dirty is set, by
 * letting the view collect its meshes. Meshes reach the chart, under or over layer by their
 * MeshType.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FenneRo;
using OBLADOR;
using LordaRel.XP;
using LordaRel.XP.Dbg;
using Newtonsoft.Json;
using OpenTK;

namespace LordaRel.IOSLib {
	public class SceneController {
		/// <summary>
		/// Reused every frame: PopulateDrawables clears it and the view refills it before it is
		/// handed to the rendering engine.
		/// </summary>
		private List<GLMesh> drawables = new List<GLMesh>();

		/// <summary>
		/// Meshes queued by remove_asap_schedule and drained at the start of the next
		/// PopulateDrawables.
		/// </summary>
		List<GLMesh> remove_asap = new List<GLMesh>();

		// General parameters
		public static bool tk_animate = true;

		public static bool SimpleES1 = true;
		public static bool dummy_glview = false;
		public static bool use_retina = true;
		public static bool render_log = false;
		public static bool line_mode = false;
		public static bool gl_overlays = false;
		public static bool log_gestures = false;
		public static bool log_multi = false;
		public static bool log_tiling = false;
		public static bool log_scalecalc = false;
		public static bool log_charting = false;
		public static bool log_ani = false;
		public static bool log_geo = false;
		/// <summary>
		/// Incremented once per DrawScene, whether or not the frame is actually rendered.
		/// </summary>
		public static int frame_count = 0;

		// Geometry-ish stuff
		public static bool spherical = true;

		public static SCREEN_PROJECTION screen_projection = SCREEN_PROJECTION.SPHERICAL;
		/// <summary>
		/// Multiplier from points to pixels; record_view_size and SizeInPt/max_pt use it.
		/// </summary>
		public static float ScreenScale = 1; // 2 for dev ipad version & retina iphones, otherwise 1
		public static int tap_type = 0;

		// Layout parameters
		public static bool showChart = false;

		public static bool showLabels = false;
		public static bool showTrack = false;
		public static bool showNavlines = false;
		public static bool showInteractor = true;
		public static bool showLatLines = true;
		public static bool showAxes = false;

		public static bool showUnderlay = true;
		public static LAYER_TYPE underlayType = LAYER_TYPE.TILED;
		public static int underlayTileSource = 1;

		public static bool showOverlay = false;
		public static LAYER_TYPE overlayType = LAYER_TYPE.TILED;
		public static int overlayTileSource = 2;

		//working paramaters
		public static bool track_disabled = false;

		public static bool gps_disabled = true;
		public static bool gesture_training = false;
		public static bool free_rotation = false; // PINCH-ROTATE
		public static bool frosty = false;
		public static bool multiLayer = true;
		public static bool testTiles = false;
		public static bool topoTiles = false;
		public static bool legacy_fade = false;
		public static bool display_triangles = false;

		public static bool gps_simulate = false;
		public static bool gps_replay = false;
		public static bool show_magnetic = true;
		public static bool track_info = false;

		public static uint MESH_TRIANGLE_COUNT = 1000; // enhanced mesh1 * 100 for better moving earth
		public static uint MESH_TRIANGLE_COUNT2 = 100;

		public static float MESH_SPAN = 1.0f;
		public static float WORLD_SPAN = 1.0f;
		/// <summary>
		/// DrawScene renders only while this is set; changes_check and UpdateFlatRound set it.
		/// </summary>
		public static bool scene_dirty = true;
		public static int dpf = 0;
		public static int dtpf = 0;
		public static int tpf = 0; // tiles per frame limit
		public static int lpf = 0; // libiPhone per frame
		public static float fps = 0; // last calculated fps

		public static bool StripTiles = false;
		public static bool test_animate = false;
		public static bool test_animate2 = true;
		public static bool test_bezier = true;
		public static bool viewportLimits = false;
		public static bool show_tilespec = false;

		public static bool show_tilespec2 = false;
		public static bool perflog = true;
		public static bool log_mem = false;
		public static bool apply_common = false;
		public static bool flatten_atlas = false;
		public static bool debug_hide = true; // should be true

		public static bool retile_less = true;

		public static bool retile_more = false;
		public static bool retile_disable = false;

		public static bool check_charts = false;

		public static bool target_active = true;

		public static bool atlas_tiler = false;
		public static bool retile2c = true;

		public static bool rotate_background = true;

		public static bool selection_mode = false;

		public static int max_geotile_level = 17; // tilewire level for emexos

		public static bool target_visible = false;
		public static bool autohide_menu = false;
		public static bool centerNextValidPosition = false;

		public static MButton globalMenuButton = null;
		public static bool offline_mode = false;

		// The Render itself
		private RenderingEngine m_renderingEngine;

		public int display_depth = 0;
		/// <summary>
		/// Set once in Init from the width and height passed in, and used by ScreenSize.
		/// </summary>
		public static ivec2 glport_size_px;
		/// <summary>
		/// Refreshed on every frame by record_view_size from the live layer bounds, so it follows
		/// rotation and resizing.
		/// </summary>
		public static ivec2 viewport_size_px;
		public static int view_max_px;

		/// <summary>
		/// Half of glport_size_px; it is given to TouchMove as the gesture centre.
		/// </summary>
		private ivec2 glport_mid;

		/// <summary>
		/// Staged here and copied into screen_projection only when ApplyToScreenProjection is
		/// called.
		/// </summary>
		public static SCREEN_PROJECTION changed_projection;

		public SceneOld view;

		HUD hud;
		public TouchMove touch_move = null;
		public TouchSelect touch_select = null;
		public SliceTimer st;
		public AppHook app_hook = null;
		public CommonMesh common_mesh = null;
		/// <summary>
		/// Set by the constructor; the static helpers below reach the live controller through it,
		/// so they need a constructed SceneController.
		/// </summary>
		public static SceneController instance;
		Background bg;

		public static OvOldLongPress touch_oldselect;

		public static CalipersController calipers;

		public ChartTableController chartTableController;
		public FeedbackAreaController feedbackController;
		/// <summary>
		/// Created in Init, so it is null until Init runs.
		/// </summary>
		public CmdRouter cmdRouter; // defined and instantiated in SceneController.
		public LocationController locationController;
		public NavPaneController navPaneController;
		public MenuControllerGeo1 menuController;

		/// <summary>
		/// state_recover runs before anything else is set up. Because menuController is still null
		/// at that point, any GPS toggle it triggers returns before Navigation.reinit and the menu
		/// update.
		/// </summary>
		public SceneController(RenderingEngine renderingEngine) {
			instance = this;
			state_recover();

			m_renderingEngine = renderingEngine;
			remove_asap = new List<GLMesh>();
			hud = new HUD();
			st = new SliceTimer();
			app_hook = new AppHook();
			Director.touch_init();
		}

		/// <summary>
		/// Json.NET serialises its public fields to viewer.json, so renaming a field stops older
		/// saved files from restoring it. The rotation quaternion is stored as four doubles, and
		/// zoom holds TouchMove.height_scale.
		/// </summary>
		public class viewer_state {
			public string sel_chart;
			public double tilt;
			public double zoom;
			public double rot_X, rot_Y, rot_Z, rot_W;
			public bool offline;
			public bool gps_disabled;
			public bool geolayer;
			public bool chartlayer;
			public bool retile_less;
			public double self_lat;
			public double self_lon;
			public int self_when; // time
			public bool location_invalid;

			public viewer_state(double tilt, double zoom, Quaterniond rotation, string sel_chart) {
				this.tilt = tilt;
				this.zoom = zoom;
				this.rot_X = rotation.X;
				this.rot_Y = rotation.Y;
				this.rot_Z = rotation.Z;
				this.rot_W = rotation.W;
				this.sel_chart = sel_chart;
			}
		}

		public SceneOld scene {
			get {
				return this.view;
			}
		}

		/// <summary>
		/// May remain null when no file exists or recovery fails; Init still passes it on to
		/// LocationController.
		/// </summary>
		public viewer_state persisted;
		public bool viewer_state_dirty;

		public void SetupCommon() {
			common_mesh = new CommonMesh();
		}

		/// <summary>
		/// Controllers are created before the view because the chart view comes from
		/// chartTableController. TouchSelect wraps the TouchMove built just before it. The
		/// rendering engine is initialised before Background, and Navigation is given that
		/// Background.
		/// </summary>
		public void Init(int width, int height) {

			cmdRouter = new CmdRouter(this);
			feedbackController = new FeedbackAreaController(this);
			chartTableController = new ChartTableController(this);
			locationController = new LocationController(this, persisted);
			navPaneController = new NavPaneController(this);
			menuController = new MenuControllerGeo1(this);

			view = new SceneOld();
			view.AddUnderViews();
			view.AddChartView(chartTableController.view);
			view.AddOverViews();

			GLMesh.ShowPlatform();

			BSB.log_call();
			glport_size_px = new ivec2(width, height);
			glport_mid = glport_size_px / 2;

			// The first argument is 40% of the width, for example 768 px wide gives 307.2.
			touch_move = new TouchMove(width * .4f, new Vector2(glport_mid.x, glport_mid.y));
			touch_select = new TouchSelect(touch_move);

			m_renderingEngine.Initialize();
			bg = new Background();
			Navigation.init(bg);

			SetupCommon();
		}

		string state_file() {
			return MainSpace.App.data_path + "/Library/viewer.json";
		}

		/// <summary>
		/// With no file the static defaults stay as they are. Any exception while reading or
		/// applying the file is logged and the defaults that were not yet overwritten remain.
		/// </summary>
		void state_recover() {
			if (!File.Exists(state_file()))
				return;
			try {
				var line = File.ReadAllText(state_file());

				Log.imsg("SceneController: {0}", line);
				this.persisted = JsonConvert.DeserializeObject<viewer_state>(line);
				// A raw text check: if any serialised value is NaN, the stored location is marked
				// invalid rather than used.
				if (line.Contains("NaN"))
					persisted.location_invalid = true;

				showChart = persisted.chartlayer;

				// A saved geolayer only ever turns the tiled underlay on; a false value leaves the
				// defaults.
				if (persisted.geolayer) {
					showUnderlay = true;
					underlayType = LAYER_TYPE.TILED;
				}

				retile_less = persisted.retile_less;
				offline_mode = persisted.offline;

				// The static default is gps_disabled = true, so toggle_gps_step3 flips it to
				// enabled here, which brings the live state in line with the saved one.
				if (!persisted.gps_disabled)
					toggle_gps_step3();

				Log.imsg("Recover succeeded ({0})", state_file());
			} catch (Exception ex) {
				Log.imsg("Recover failed {0} ({1})", ex.ToString(), state_file());
			}
		}

		/// <summary>
		/// Takes a fresh snapshot from TouchMove, Charting and the location controller and
		/// overwrites the file. Failures are logged, not thrown.
		/// </summary>
		public void state_persist() {
			try {
				persisted = new viewer_state(
					TouchMove.instance.m_tilt,
					TouchMove.instance.height_scale,
					TouchMove.instance.m_orientation,
					Charting.cur_chart_name()
				);
				persisted.chartlayer = showChart;
				// Saved as true only for a visible tiled underlay; a simple underlay is stored as
				// false.
				persisted.geolayer = showUnderlay && underlayType == LAYER_TYPE.TILED;
				persisted.retile_less = retile_less;
				persisted.offline = offline_mode;
				persisted.self_lat = locationController.self_lat;
				persisted.self_lon = locationController.self_lon;
				persisted.self_when = locationController.self_when;
				persisted.gps_disabled = gps_disabled;
				clib.string_to_file(JsonConvert.SerializeObject(persisted), state_file());
				Log.imsg("Persist succeeded ({0})", state_file());
			} catch (Exception ex) {
				Log.imsg("Persist failed {0} ({1})", ex.ToString(), state_file());
			}
		}

		public void record_view_size() {
			var layer = SceneVC.instance.View.Layer.PresentationLayer as CoreAnimation.CALayer;
			float sc = ScreenScale;
			// Converts the presentation layer's point bounds to pixels, for example 320×480 at
			// scale 2 gives 640×960.
			viewport_size_px = new ivec2((int)(layer.Bounds.Width * sc), (int)(layer.Bounds.Height * sc));
		}

		/// <summary>
		/// rendered comes back true only when scene_dirty was set and the drawables were rendered
		/// this frame.
		/// </summary>
		public void DrawScene(out bool  rendered) {
			st.update_start();
			record_view_size();
			frame_count++;

			rendered = false;
			render_aux();
			m_renderingEngine.PreRender();

			st.update_done();
			// Called before the dirty check so the viewer state can be saved on frames that draw
			// nothing.
			persist();
			if (!scene_dirty)
				return;

			st.render_start();

			// Prepare the scene data and build the drawables
			PopulateDrawables(drawables);

			m_renderingEngine.Render(drawables);
			st.render_done();
			rendered = true;
		}

		private void render_aux() {
			touch_move.momentum_event();
			touch_move.rubber_banding();
			changes_check();
			Dynamics.dynamics_run();
			status_check();
			Animator.instance.Animate();
		}

		/// <summary>
		/// Handles scheduled removals first, then rebuilds the draw list from a fresh traversal of
		/// the view.
		/// </summary>
		private void PopulateDrawables(List<GLMesh> drawables) {
			// Only chart tile and chart outline meshes are passed to the chart layer's delayed
			// removal. Every other queued mesh is simply dropped when the queue is cleared.
			foreach (var mesh in remove_asap)
				if (mesh.type == MeshType.CHART_TILE || mesh.type == MeshType.CHART_OUTLINE) {
					view.chart_layer.delayed_remove(mesh);
				} else if (mesh.type == MeshType.SIMPLE_EARTH || mesh.type == MeshType.EARTH_TILE) {
					if (mesh.overlay)
						continue;
				}
			remove_asap.Clear();
			drawables.Clear();
			view.Visit(drawables);
		}

		public void hide_all() {
			List<GLMesh> all = view.chart_layer.chart_drawables();
			foreach (GLMesh g in all)
				g.hidden = true;
		}

		/// <summary>
		/// bg is null until Init, so frames before then skip this. A null result means nothing is
		/// pending; otherwise every request is applied here and a redraw is forced.
		/// </summary>
		void changes_check() {
			if (bg == null)
				return;
			var changes = bg.changes_fetch();
			//apply thread changes with OpenGL thread
			if (changes == null)
				return;
			foreach (ChangeRequest cr in changes)
				cr.change_apply(this);
			//have a change, so redraw
			scene_dirty = true;
		}

		/// <summary>
		/// The touch view is converted before the flag flips, so TouchMove still sees the old
		/// projection while it converts.
		/// </summary>
		public void ToggleFlatRound() {
			if (spherical) {
				touch_move.Convert3Dto2D();
				spherical = false;
			} else {
				touch_move.Convert2Dto3D();
				spherical = true;
			}
		}

		public void ApplyToScreenProjection() {
			screen_projection = changed_projection;
		}

		/// <summary>
		/// Rebuilds the earth tile, navigation and embellishment meshes for the current projection
		/// and forces a redraw.
		/// </summary>
		public void UpdateFlatRound() {
			Geography.trigger_remesh(SceneController.instance.geotile_drawables());
			Navigation.remesh();
			Embellishment.remesh();
			scene_dirty = true;
		}

		public static Vector2 ScreenSize() {
			return new Vector2(glport_size_px.width, glport_size_px.height);
		}

		/// <summary>
		/// The longitude comes from atan(-Z/X) in degrees, which is first in (-90, 90). It is
		/// shifted by 180 when X &gt; 0 and then wrapped past 180. For example X=-1, Z=-1 gives
		/// atan(-1) = -45 and stays -45; X=1, Z=0 gives 0+180 = 180.
		/// </summary>
		public static LLPointD geometric3D_to_ll(Vector3d pt) {
			double lon = MathStd.todegrees(Math.Atan(-pt.Z / pt.X));
			if (pt.X > 0)
				lon += 180;
			if (lon > 180)
				lon -= 360;
			// Y must lie within ±WORLD_SPAN, otherwise Asin yields NaN; Y equal to WORLD_SPAN
			// gives 90.
			double lat = MathStd.todegrees(Math.Asin(pt.Y / WORLD_SPAN));
			var ret = new LLPointD(lat, lon);
			return ret;
		}

		public static LLPointD geometric2D_to_ll(Vector2d pt) {
			// minlat is the Y bound of the flat map, and Y is clamped to ±minlat so the conversion
			// stays inside the Mercator limit.
			double minlat = MathGeo.lat_equid_to_mercator(TiledEarth.MERC_MAX, TiledEarth.MERC_MAX) / 90;
			double geoy = pt.Y;
			if (geoy > minlat)
				geoy = minlat;
			if (geoy < -minlat)
				geoy = -minlat;
			// Maps X from 0..4 onto -180..180; for example X=2 gives 0 and X=3 gives 90.
			double lon = (pt.X - 2) / 2 * 180;
			// Rescales Y so that the bound minlat becomes MERC_MAX before it is converted back to
			// an equidistant latitude.
			double scmlat = geoy * TiledEarth.MERC_MAX / minlat;
			double lat = MathGeo.lat_mercator_to_equid(scmlat, TiledEarth.MERC_MAX);
			var ret = new LLPointD(lat, lon);
			return ret;
		}

		/// <summary>
		/// Collects earth tiles from both the under and the over layer, which is what the remesh
		/// and relayer calls need.
		/// </summary>
		List<GLMesh> geotile_drawables() {
			var gtd = new List<GLMesh>();
			view.under_layer.geotile_drawables(gtd);
			view.over_layer.geotile_drawables(gtd);
			return gtd;
		}

		public static void trigger_relayer() {
			Geography.trigger_relayer2(instance.geotile_drawables());
		}

		public static void trigger_reembelish() {
			Embellishment.trigger_relayer2(instance.view.over_layer.overlay_drawables());
		}

		void status_check() {
		}

		/// <summary>
		/// The mesh stays drawable until the next frame's PopulateDrawables.
		/// </summary>
		public void remove_asap_schedule(GLMesh mesh) {
			remove_asap.Add(mesh);
		}

		public void add_drawable(MAtlas matlas) {
			view.track_layer.AddDrawable(matlas);
		}

		/// <summary>
		/// Chart tiles and outlines go to the chart layer. Earth meshes go to the under layer
		/// unless flagged overlay, and everything else goes to the over layer. rem_drawable mirrors
		/// this routing, so a mesh must keep its type and overlay flag between the two calls.
		/// </summary>
		public void add_drawable(GLMesh drawable) {
			var type = drawable.GetType();
			if (drawable.type == MeshType.CHART_TILE || drawable.type == MeshType.CHART_OUTLINE) {
				view.chart_layer.add_drawable(drawable);
			} else if (drawable.type == MeshType.SIMPLE_EARTH || drawable.type == MeshType.EARTH_TILE) {
				if (!drawable.overlay) {
					view.under_layer.add_drawable(drawable);
					dc++;
				} else
					view.over_layer.add_drawable(drawable);
			} else
				view.over_layer.add_drawable(drawable);
		}

		/// <summary>
		/// Net count of non-overlay earth meshes in the under layer: each add_drawable raises it
		/// and each rem_drawable lowers it.
		/// </summary>
		public static int dc = 0;

		public void rem_drawable(GLMesh drawable) {
			if (drawable.type == MeshType.CHART_TILE || drawable.type == MeshType.CHART_OUTLINE) {
				view.chart_layer.rem_drawable(drawable);
			} else if (drawable.type == MeshType.SIMPLE_EARTH || drawable.type == MeshType.EARTH_TILE) {
				if (!drawable.overlay) {
					view.under_layer.rem_drawable(drawable);
					dc--;
				} else
					view.over_layer.rem_drawable(drawable);
			} else
				view.over_layer.rem_drawable(drawable);
		}

		DateTime last_saved;

		/// <summary>
		/// Throttles saving. The viewport must have been still for 2 seconds and marked dirty, and
		/// at least 5 seconds must have passed since the last save. last_saved starts at
		/// DateTime.MinValue, so the first eligible frame saves.
		/// </summary>
		void persist() {
			var tm = TouchMove.instance;
			if ((DateTime.Now - tm.viewport_timestamp).TotalSeconds < 2)
				return;
			if (!tm.viewport_dirty)
				return;
			if ((DateTime.Now - last_saved).TotalSeconds < 5)
				return;
			tm.viewport_dirty = false;
			last_saved = DateTime.Now;
			state_persist();
		}

		/// <summary>
		/// Either branch hands the flip to toggle_gps_step3, which reads gps_disabled itself.
		/// </summary>
		public void toggle_gps() {
			if (gps_disabled) {
				toggle_gps_step3();
			} else {
				toggle_gps_step3();
			}
		}

		/// <summary>
		/// Reloads the tracking module with the given type before flipping GPS.
		/// </summary>
		public void toggle_gps_step2(int type) {
			TrackingModule.instance.tm_reload(type);
			toggle_gps_step3();
		}

		/// <summary>
		/// Always arms a one-shot recentre on the next valid position.
		/// </summary>
		public void toggle_gps_step3() {
			centerNextValidPosition = true;

			// target_active is first synced to the inverse of gps_disabled, so the branch below
			// always flips the real GPS state. With GPS enabled it stops tracking and power
			// monitoring; with GPS disabled it starts them.
			if (target_active != !gps_disabled)
				target_active = !gps_disabled;

			if (target_active) {
				target_active = false;
				gps_disabled = true;
				track_disabled = true;
				showTrack = false;
				PowerMonitor.PowerMonitorStop();
			} else {
				target_active = true;
				gps_disabled = false;
				track_disabled = false;
				showTrack = true;
				PowerMonitor.PowerMonitorStart();
			}

			// Init has not run yet when this is reached from state_recover, so navigation and menu
			// updates are skipped.
			if (menuController == null)
				return;

			Navigation.reinit();

			menuController.updateButtons();
		}

		/// <summary>
		/// The underlay always stays shown; only its type switches between SIMPLE and TILED. Earth
		/// tiles and embellishments are then relayered.
		/// </summary>
		public void toggle_terrain() {
			if (terrain_visible()) {
				showUnderlay = true;
				underlayType = LAYER_TYPE.SIMPLE;
			} else {
				showUnderlay = true;
				underlayType = LAYER_TYPE.TILED;
			}
			SceneController.trigger_relayer();
			SceneController.trigger_reembelish();
			SceneVC.instance.recolor_status();
		}

		public bool terrain_visible() {
			return showUnderlay && underlayType != LAYER_TYPE.SIMPLE;
		}

		public void toggle_chart() {
			showChart = !showChart;
			ChartTableController.instance.native.update_visible();
			SceneVC.instance.recolor_status();
		}

		/// <summary>
		/// Converts view_max_px to points, for example 2048 px at scale 2 gives 1024 pt.
		/// </summary>
		public static float SizeInPt() {
			return view_max_px / ScreenScale;
		}

		public static float SizeInPx() {
			return view_max_px;
		}

		public static float max_px {
			get {
				return view_max_px;
			}
		}

		public static float max_pt {
			get {
				return view_max_px / ScreenScale;
			}
		}

		static int last_target = 0;

		/// <summary>
		/// Requests a background processing reset only when the primary chart's target level
		/// differs from the last one seen. last_target starts at 0, so the first non-zero level
		/// triggers it.
		/// </summary>
		public static void check_reset() {
			Chart c = Charting.primary_chart();
			if (c == null)
				return;
			int next_target = target_level(c);
			if (next_target == last_target)
				return;
			last_target = next_target;
			Background.processing_reset = true;
		}

		/// <summary>
		/// level_res is the chart's base scale divided by screen resolution times a limit. That
		/// limit is res_limit, times 6 when retile_less is set, then times 1.5. Thresholds 16, 8, 4
		/// and 2 pick levels 4 to 1, and anything lower gives 0. For example, with limit 9,
		/// screen_res 1000 and scale_base 100000, level_res is about 11.1, so the level is 3.
		/// </summary>
		public static int target_level(Chart chart) {
			float limit = Chart.res_limit;
			double screen_res = Background.orientation.screen_resolution;
			if (retile_less)
				limit *= 6;
			limit *= 1.5f;
			double level_res = chart.scale_base / (screen_res * limit);
			int target = 0;
			if (level_res >= 16)
				target = 4;
			else if (level_res >= 8)
				target = 3;
			else if (level_res >= 4)
				target = 2;
			else if (level_res >= 2)
				target = 1;
			else
				target = 0;

			return target;
		}

		public void registerFeedback(FeedbackPresenter fb) {
			feedbackController.registerFeedback(fb);
		}

		/// <summary>
		/// False before the constructor runs, before Init creates bg, and until the background
		/// reports init_done.
		/// </summary>
		public static bool bg_ready() {
			if (instance == null)
				return false;
			return instance.background_ready();
		}

		public bool background_ready() {
			if (bg == null)
				return false;
			if (!bg.init_done)
				return false;
			return true;
		}

		/// <summary>
		/// True only while the swipe alpha is strictly between 0.1 and 0.9, that is, mid-crossfade.
		/// </summary>
		public static bool cross_faded() {
			return ChartTableSelectX.chart_swipe_alpha > 0.1 && ChartTableSelectX.chart_swipe_alpha < 0.9;
		}

		/// <summary>
		/// Requires Init to have created menuController.
		/// </summary>
		public static void hideMenuNow() {
			instance.menuController.hideMenuNow();
		}

		public static void autoHideMenuNow() {
			if (!autohide_menu)
				return;
			hideMenuNow();
		}

		/// <summary>
		/// Tile loading is restarted only when switching back online; going offline triggers
		/// nothing.
		/// </summary>
		public static void toggle_online() {
			offline_mode = !offline_mode;
			if (!offline_mode)
				trigger_relayer(); // restart loading if on
		}

		public static void toggle_info() {
			show_tilespec = !show_tilespec;
			trigger_relayer();
		}

		/// <summary>
		/// Halves height_scale when HD turns on and doubles it when HD turns off, then propagates
		/// the scale.
		/// </summary>
		public static void toggle_hd() {
			retile_more = !retile_more;

			float zoom = 2;
			if (retile_more) {
				TouchMove.instance.viewport_ani_scale((float)(TouchMove.instance.height_scale * (1 / zoom)));
			} else {
				TouchMove.instance.viewport_ani_scale((float)(TouchMove.instance.height_scale * zoom));
			}
			TouchMove.instance.scale_propagate(false);
		}

		public static bool gps_enabled() {
			return !gps_disabled;
		}

		/// <summary>
		/// Ignored in selection mode. A pending one-shot recentre always wins and is then cleared.
		/// Otherwise the view follows the location only when GPS is on and the viewport has been
		/// idle for 60 according to viewport_idle_for.
		/// </summary>
		public static void UpdateViewportLocation(LLPointD location) {
			if (selection_mode)
				return;
			if (centerNextValidPosition) {
				Console.WriteLine("CenterScreen TouchMove lat={0} lon={1}", location.lat, location.lon);
				TouchMove.set_viewport_ll(location);
				centerNextValidPosition = false;
			} else if (gps_enabled() && instance.touch_move.viewport_idle_for(60)) {
				TouchMove.set_viewport_ll(location);
			}
		}
	}
}
