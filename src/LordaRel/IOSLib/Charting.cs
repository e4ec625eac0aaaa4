/*
 * Loads the chart folio, switches between single charts and named chart sets, and schedules chart
 * mesh, tile and native preprocessing work. At startup init fills the folio on a background thread
 * from the chart files in the local NZ folder. It then picks the initial chart from the persisted
 * selection or starts pick mode. Each tick calc_updates runs refolio to show or hide charts when
 * Background has a refolio request. It then either remeshes or reorders and retiles the displayed
 * charts, and process_updates drains the queued nodes a few at a time. Preprocessing state in the
 * prcc_ fields is shared between the caller and one worker thread under prcc_lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using OpenTK;
using OpenTK.Graphics.ES20;



using UIKit;

using LordaRel.XP;
using FenneRo;
using OBLADOR;
using System.Runtime.InteropServices;
using ObjCRuntime;

namespace LordaRel.IOSLib
{
    public class Charting
    {
        /// <summary>
        /// When true, local_charts deletes each chart's ".cached" marker and the preprocess worker
        /// deletes every ".png" file in the chart path before it runs.
        /// </summary>
        public static bool delete_cache = false;
        /// <summary>
        /// Assigned by the constructor; refolio and rechart send their order-front requests through
        /// it, so a Charting must be constructed before those run.
        /// </summary>
        public static Background queue=null;
        public static ChartOutlines chart_outlines = null ;

        public Charting(Background bg)
        {
            queue = bg; 
        }
        /// <summary>
        /// Keyed by the chart file name as enumerated from disk; refolio looks names up
        /// case-insensitively, but set loading uses an exact TryGetValue.
        /// </summary>
        public static ConcurrentDictionary<string,Chart> folio_set = new ConcurrentDictionary<string,Chart>();
        public static List<Chart>              available_charts = new List<Chart>();
        /// <summary>
        /// Index 0 is the primary chart: chart_scale, primary_chart and cur_chart_name read it, and
        /// rechart moves the chosen chart there.
        /// </summary>
        public  static List<Chart>              displayed_charts = new List<Chart>();
        /// <summary>
        /// Both queues are filled by the displayed charts during remesh and retile, and drained a
        /// few nodes per call by process_updates.
        /// </summary>
        private static List<TiledChartNode>    remesh_queue = new List<TiledChartNode>();
        private static List<TiledChartNode>    retile_queue = new List<TiledChartNode>();

        public static int sets_current = 0;

        /// <summary>
        /// The position of each name is its set id, as used by select_setbyid and by refolio
        /// through Background.refolio_wanted; every name needs a matching key in sets_charts.
        /// </summary>
        public static List<string> sets_names = new List<string>
        {
            "All",
            "None",
            "NZ Ocean",
            "NZ Approaches",
            "NZ Coastal - Northland",
            "NZ Coastal - Fiordland",
            "NZ Detail",
            "NZ21 only",
            "Three Kings only",
            "Whangarei only",
            "Whangarei (view restricted)",
            "Gt Barrier",
            "Gt Barrier West",
            "Lt Barrier"
        };
        /// <summary>
        /// File names here must match folio keys exactly for the set branch of refolio; names
        /// missing from the folio are skipped there.
        /// </summary>
        public static Dictionary<string,List<string> >sets_charts = new Dictionary<string,List<string>>
        {
            {"All", new List<string>{ "NZ14060.kap", "NZ14065.kap", "NZ21.kap", "NZ22.kap", "NZ23.kap", "NZ24.kap", "NZ25.kap", "NZ5214.kap", "NZ5219.kap", "NZ4111.kap", "Canada.kap", "NZ41.kap", "NZ51.kap", "NZ52.kap", "NZ53.kap", "NZ7622.kap", "NZ7623.kap", "NZ7624.kap", "NZ7653.kap", "NZ7654.kap", "NZ5215.kap" }},
            {"None", new List<string>{}},
            {"NZ Ocean", new List<string>{ "NZ14060.kap", "NZ14065.kap"}},
            {"NZ Approaches", new List<string>{ "NZ21.kap", "NZ22.kap", "NZ23.kap", "NZ24.kap", "NZ25.kap"}},
            {"NZ Coastal - Northland", new List<string>{ "NZ41.kap", "NZ51.kap", "NZ52.kap", "NZ53.kap" }},
            {"NZ Coastal - Fiordland", new List<string>{ "NZ7622.kap", "NZ7623.kap", "NZ7624.kap", "NZ7653.kap", "NZ7654.kap"}},
            {"NZ Detail", new List<string>{ "NZ5214.kap", "NZ4111.kap"}},
            {"NZ21 only", new List<string>{ "NZ21.kap" }},
            {"Three Kings only", new List<string>{ "NZ4111.kap" }},
            {"Whangarei only", new List<string>{ "NZ5214.kap", "NZ5215.kap" }},
            {"Whangarei (view restricted)", new List<string>{ "NZ5214.kap" }},
            {"Gt Barrier", new List<string>{ "NZ5222.kap" }},
            {"Gt Barrier West", new List<string>{ "NZ5222.kap", "NZ5223.kap", "NZ5224.kap" }},
            {"Lt Barrier", new List<string>{ "NZ5221.kap" }}
        };

        //////////////////////////////////////////////////////
        public static GLTexture default_grid=null;

        /// <summary>
        /// Startup order matters: the folio loads asynchronously, so sel_chart_init runs here with
        /// the folio possibly empty and runs again at the end of folio_init.
        /// </summary>
        public static void init()
        {
            // pilot chart
            if(pilot_chart == null)
            {
                // The pilot chart is built once and kept outside the folio; refolio reuses it when
                // that name is requested.
                pilot_chart = new Chart("03SPPC1998.kap");
            }

            string dir_path = MainSpace.App.chart_path2("");
            if(!Directory.Exists(dir_path))
                Directory.CreateDirectory(dir_path);

            MThread.ASync(()=>{folio_init();});

            sel_chart_init();

            grid_init();

            // Outline data is loaded before the outlines object builds its scene, and the static
            // field is assigned only after scene_update, so other code never sees a half-built
            // instance.
            ChartOutlines.load_data();
            ChartOutlines outlines = new ChartOutlines();
            outlines.scene_update();
            chart_outlines = outlines;
        }

        private static bool remesh_trigger = false;

        /// <summary>
        /// Old drawables are hidden immediately, but the rebuild is deferred: the flag is consumed
        /// by the next calc_updates.
        /// </summary>
        public static void trigger_remesh(List<GLMesh> old_drawables)
        {
			GLMesh.hide_drawables (old_drawables);
            remesh_trigger = true;
        }

        /// <summary>
        /// refolio runs every tick; a pending remesh replaces rechart and retile for that tick, so
        /// reordering and retiling wait one tick after a remesh.
        /// </summary>
        public static void calc_updates()
        {
            LordaRel.XP.Dbg.StopWatch sw = new LordaRel.XP.Dbg.StopWatch();
            refolio();
            if(remesh_trigger)
            {
                remesh_trigger = false;
                remesh();
            }
            else
            {
                rechart();
                retile();
            }
            total_ms = sw.ElapsedMilliseconds;
        }
        /// <summary>
        /// Returns a copy of the keys so that callers can remove entries from the list while the
        /// folio itself stays unchanged.
        /// </summary>
        private static List<string> folio_list()
        {
            List<string> list = new List<string>();
            foreach(var name in folio_set.Keys)
                list.Add(name);
            return list;
        }
        public class ChartFilespec
        {
            public string name;
            public string filename;
            public string set;
            public ChartFilespec(string name, string set, string filename)
            {
                this.name = name;
                this.set = set;
                this.filename = filename;
            }
        }
        private static bool must_copy = true;
        public static string prcc_lock = "prcc_lock";
        /// <summary>
        /// Returns one spec per file in the NZ chart folder, using the bare file name with set "NZ"
        /// and an empty filename. The first call also refreshes the bundled charts in that folder.
        /// </summary>
        public static List<ChartFilespec> local_charts()
        {
            // Runs only once per process, because must_copy is cleared before any file work.
            if(must_copy)
            {
                must_copy = false;
                string resname = OBLADOR.XEnv.PathForResource("Alaska.kap","");
                string fname = MainSpace.App.chartfile("NZ",clib.fileonly("Alaska.kap"));
                // ALASKA CHART
                if(System.IO.File.Exists(fname))
                    System.IO.File.Delete(fname);
                // ALASKA PWS CHART
                fname = MainSpace.App.chartfile("NZ",clib.fileonly("PWS.kap"));
                if(System.IO.File.Exists(fname))
                    System.IO.File.Delete(fname);
                fname = MainSpace.App.chartfile("NZ","");
                // copy Canada to home charting directory
                clib.create_path_if(fname);
                resname = OBLADOR.XEnv.PathForResource("Canada.kap","");
                fname = MainSpace.App.chartfile("NZ",clib.fileonly("Canada.kap"));
                // Bundled charts are copied only when absent, so an existing copy in the folder is
                // kept.
                if(!System.IO.File.Exists(fname))
                    System.IO.File.Copy(resname,fname);

                // ALASKA CENTRE CHART
                resname = OBLADOR.XEnv.PathForResource("AlaskaCentre.kap","");
                fname = MainSpace.App.chartfile("NZ",clib.fileonly("AlaskaCentre.kap"));
                if(!System.IO.File.Exists(fname))
                    System.IO.File.Copy(resname,fname);
                // ALASKA EAST CHART
                resname = OBLADOR.XEnv.PathForResource("AlaskaEast.kap","");
                fname = MainSpace.App.chartfile("NZ",clib.fileonly("AlaskaEast.kap"));
                if(!System.IO.File.Exists(fname))
                    System.IO.File.Copy(resname,fname);
                // ALASKA PWS CHART
                resname = OBLADOR.XEnv.PathForResource("AlaskaPWS.kap","");
                fname = MainSpace.App.chartfile("NZ",clib.fileonly("PWS.kap"));
                // Unlike the other bundled charts, PWS.kap is deleted first and then copied from
                // the AlaskaPWS.kap resource, so it is replaced on each first call.
                if(System.IO.File.Exists(fname))
                    System.IO.File.Delete(fname);
                if(!System.IO.File.Exists(fname))
                    System.IO.File.Copy(resname,fname);
            }
            List<ChartFilespec> flist = new List<ChartFilespec>();
            string folder_path = MainSpace.App.chartfile("NZ","");
            clib.create_path_if(folder_path);
            // Every file in the folder becomes a spec, whatever its extension.
            var files = System.IO.Directory.EnumerateFiles(folder_path);
            foreach(var filename in files)
            {
                flist.Add(new ChartFilespec(clib.fileonly(filename),"NZ",""));
                Log.imsg("FOLIO ADD: {0}",clib.fileonly(filename));
                if(delete_cache)
                {
                    string cached_fname = MainSpace.App.chartfile("NZ",clib.fileonly(filename)+".cached");
                    if(System.IO.File.Exists(cached_fname))
                    {
                        System.Console.WriteLine("DEL="+cached_fname);
                        System.IO.File.Delete(cached_fname);
                    }
                }
            }
            return flist;
        }
        /// <summary>
        /// Does nothing once the folio holds any chart, so repeated calls do not reload it.
        /// </summary>
        private static void folio_init()
        {
            // folio already created?
            if(folio_set.Count > 0)
                return;

            // load all the available charts
            Chart.record_fails(true);
            var charts0 = local_charts();
            foreach (var tup in local_charts())
            {
                folio_add(tup.name,tup.set);
            }
            Chart.record_fails(false);

            // chart are read now, run chart checks
            if(Chart.fails_list.Count>0)
            {
                // The error is shown on the main thread as a count plus the names, e.g. two
                // failures give "x2 : A.kap, B.kap".
                SceneVC.instance.BeginInvokeOnMainThread(()=>{
                    string linelist = string.Format("x{0} : {1}",Chart.fails_list.Count,string.Join(", ",Chart.fails_list.ToArray()));
                    ExtraUI.instance.chart_error("Calibration load failed "+linelist);
                    Log.imsg("Calibration invalid "+linelist);
                });
            }

            // Selection is repeated now that the folio is populated, because the call in init may
            // have run against an empty folio.
            sel_chart_init();
        }

        /// <summary>
        /// A persisted selection becomes a refolio request of the form "chart_" plus the
        /// lower-cased name. When none is stored, pick mode lets the user choose.
        /// </summary>
        private static void sel_chart_init()
        {
            SceneController.viewer_state persisted = SceneController.instance.persisted;
            if(persisted != null && persisted.sel_chart.Length > 0)
            {
                Background.refolio_trigger("chart_"+persisted.sel_chart.ToLower());
            }
            else
            {
                // choose best chart for position
                ChartTableSelectX.start_pickmode();
            }
        }
 
        /// <summary>
        /// Charts marked chart_bad are not added. TryAdd keeps the first chart on a duplicate name.
        /// </summary>
        public static void folio_add(string name,string folio)
        {
            Chart chart = new Chart(name);
            if(chart.chart_bad)
            {
                return;
            }
            folio_set.TryAdd(name,chart);
        }

        /// <summary>
        /// Returns 1 when no chart is displayed, otherwise the primary chart's scale.
        /// </summary>
        public static float chart_scale()
        {
            if(displayed_charts.Count == 0)
                return 1;
            Chart chart = displayed_charts[0];
            return chart.chart_scale;
        }
        /// <summary>
        /// Returns null when nothing is displayed, so callers must check before use.
        /// </summary>
        public static Chart primary_chart()
        {
            if(displayed_charts.Count == 0)
                return null;
            Chart chart = displayed_charts[0];
            Chart.verify_region(chart.region);
            return chart;
        }

        /// <summary>
        /// The scene is cleared only when the set actually changes. Then the enabled flags are
        /// rewritten so that only index wanted is true, and a "set_" refolio is requested.
        /// </summary>
        private static void select_setbyid(int wanted)
        {
            // hide current set
            if(wanted != Background.refolio_current)
            {
                SceneController.instance.hide_all();
            }
			for(int ii=0;ii<ListVC.chart_enabled.Count;ii++){
				Log.imsg("CHART ORDER:{0}",1);
				ListVC.chart_enabled [ii] = (ii == wanted);
			}
            Background.refolio_trigger("set_"+wanted);
        }
        /// <summary>
        /// Chooses the smallest set that contains the chart, matching names case-insensitively. For
        /// "NZ21.kap", "All" (21 charts), "NZ Approaches" (5) and "NZ21 only" (1) all match, so
        /// "NZ21 only" is picked and the index loop gives 7.
        /// </summary>
        public static void select_setbyname(string want_name)
        {
            string use_set = "none";
            int use_n = 99;
            foreach(string set_name in sets_names)
            {
                bool have_chart = false;
                List<string> chart_list = sets_charts[set_name];
                foreach(string chart_name in chart_list)
                {
                    if(chart_name.ToLower() != want_name.ToLower())
                        continue;
                    have_chart = true;
                    break;
                }
                if(!have_chart)
                    continue;
                // On equal sizes the earlier set wins, because only a strictly smaller count
                // replaces the choice; sets of 99 or more charts are never picked.
                if(chart_list.Count >= use_n)
                    continue;
                use_set = set_name;
                use_n = chart_list.Count;
            }
            // find chart set with that name
            // search sets for chart_name
            int wanted = 0;
            // Converts the chosen name back to its index; when nothing matched, the loop runs to
            // the end and wanted equals the count.
            foreach(string setn in sets_names)
            {
                if(use_set == setn)
                    break;
                wanted++;
            }
            // An index past the list falls back to the fixed index 11.
            if(wanted+1 > sets_names.Count)
                wanted = 11;
            select_setbyid(wanted);
        }
        /// <summary>
        /// Clears the scene first, so the requested chart is the only one shown after the next
        /// refolio.
        /// </summary>
        public static void select_chartbyname(string want_name)
        {
            // hide all charts
            SceneController.instance.hide_all();
            Background.refolio_trigger("chart_"+want_name);
        }
        public static string cur_chart_name()
        {
            if(displayed_charts.Count == 0)
                return "";
            return displayed_charts[0].chart_name.ToLower();
        }
        // GRID
        public static void grid_init()
        {
            // The default grid texture is flagged never_remove so that it stays loaded.
            default_grid = new GLTexture("grid256.png");
            default_grid.never_remove = true;
        }
        /// <summary>
        /// Brings the displayed chart with the smallest chart_scale that covers the view centre to
        /// the front. It does so only when the current front chart does not cover the centre, or
        /// fully contains the candidate.
        /// </summary>
        private static void rechart()
        {
			if (!SceneController.showChart)
				return;
            if(Background.orientation == null)
                return;
            LLPointD llpos = Background.orientation.center_llpoint;

            // With one chart or none there is nothing to reorder.
            if(displayed_charts.Count <= 1)
                return;
            LordaRel.XP.Dbg.StopWatch sw = new LordaRel.XP.Dbg.StopWatch();
            // send chart to front first if pos is contained in the selected chart and all other charts of the same or lower scale
            // compile candidate list of charts to which to switch to
            Chart chart1 = displayed_charts[0];
            // Checked before the loop, so the decision below uses the front chart's region as it
            // was at the start.
            bool contained11 = chart1.region.containsPoint(llpos);
            List<Chart> clist = new List<Chart>();
            foreach(Chart cursel in displayed_charts)
            {
                if(!cursel.llInRegion(llpos))
                    continue;
                clist.Add(cursel);
            }
            // take the chart with the largest scale off the front of the candidate list
            if(clist.Count == 0)
                return;
            // Keeps the smallest chart_scale, and a tie goes to the later chart. For scales 50000,
            // 10000 and 10000 the last chart wins.
            float gscale = 0;
            Chart gchart = null;
            foreach(Chart cursel in clist)
            {
                if(cursel.chart_scale <= gscale || gscale == 0)
                {
                    gscale = cursel.chart_scale;
                    gchart = cursel;
                }
            }
            // decision point
            if(gchart == null || gchart == displayed_charts[0])
                return;
            // Example: if front chart A covers the centre and candidate B spreads outside A, A
            // stays in front; B is promoted only when A fully contains it.
            if(contained11)
            {
                // if center point is contained in existing chart and the new chart starts to spread out over it then do not change
                if(!chart1.fully_contains(gchart))
                    {
                        return;
                    }
            }
            // Remove then Insert(0) moves the chart without duplicating it, and the order-front
            // request keeps the drawing order in step with the list.
            displayed_charts.Remove(gchart);
            displayed_charts.Insert(0,gchart);
            queue.scene_change(new OrderFrontReq(gchart.chart_name));
            rechart_ms = sw.ElapsedMilliseconds;
        }
        /// <summary>
        /// Charts queue their nodes only while charts are shown, but the outlines are remeshed in
        /// every case.
        /// </summary>
        public static void remesh()
        {
            Log.imsg("remesh");
			LordaRel.XP.Dbg.StopWatch sw = new LordaRel.XP.Dbg.StopWatch();
			if (SceneController.showChart) {
				foreach (Chart cursel in displayed_charts) {
					cursel.remesh (remesh_queue);
				}
			}
            chart_outlines.remesh();
            remesh_ms = sw.ElapsedMilliseconds;
        }
        /// <summary>
        /// Skipped during pick mode, so no tiles are fetched while the user is choosing a chart.
        /// </summary>
        private static void retile()
        {
            if(!SceneController.showChart)
                return;
            if(ChartTableSelectX.pick_mode)
                return;
            LordaRel.XP.Dbg.StopWatch sw = new LordaRel.XP.Dbg.StopWatch();
            foreach(Chart cursel in displayed_charts)
            {
                cursel.retile(retile_queue);
            }
            retile_ms = sw.ElapsedMilliseconds;
        }
        /// <summary>
        /// Returns true while work remains, so the caller keeps calling it. The remesh queue is
        /// drained before any tile is built.
        /// </summary>
        public static bool process_updates()
        {
            // One budget of five drawables per call is shared by both queues, which bounds the
            // time spent in each call.
            int n = 5;
            // process meshes
            while(remesh_queue.Count > 0 && n > 0)
            {
                if(Background.processing_reset)
                {
                    remesh_queue.Clear();
                    break;
                }
                var node = remesh_queue[0];
                remesh_queue.Remove(node);
                node.create_drawable();
                n--;
            }
            // Tiles wait until every queued mesh is built.
            if(remesh_queue.Count > 0)
                return true;
            while(retile_queue.Count > 0 && n > 0)
            {
                Background.showBusy();
                if(Background.processing_reset)
                {
                    // On reset, pending flags are cleared so that the discarded nodes can be
                    // queued again later.
                    foreach(TiledChartNode pending in retile_queue)
                    {
                        pending.image_pending = false;
                    }
                    retile_queue.Clear();
                    break;
                }
                TiledChartNode node = retile_queue[0];
                retile_queue.Remove(node);
                node.image_pending = false;
                // Nodes skipped on time or resolution are dropped without using up the per-call
                // budget; a later retile can queue them again.
                if(!node.time_ok())
                    continue;
                // do not fetch images that are no longer required
                if(!node.resolution_ok())
                    continue;
                node.create_drawable();
                n--;
            }
            if(retile_queue.Count > 0)
                return true;
            return false;
        }
        /// <summary>
        /// Returns 2 raised to (tile_depth - 1 - level), and 1 for the deepest level or deeper. If
        /// tile_depth were 5, level 2 loops for ii = 4 and 3 and gives 4.
        /// </summary>
        public static int level_to_pixstep(int level)
        {
            int pixstep = 1;
            for(int ii=Chart.tile_depth-1;ii>level;ii--)
                pixstep *= 2;
            return pixstep;
        }

        ////////////////////////////////////////
        // CHART DOWNLOAD
        public static void CheckOnline()
        {
            ChartDownloader.Update();
        }

        ///////////////////////////////////////////////////
        // PREPROCESS

        public static void reset_one()
        {
            // Forces the primary chart to be preprocessed again by deleting its ".cached" marker
            // and clearing cache_ready. It needs a displayed chart.
            Chart chart = primary_chart();
            Log.imsg("RESET chart "+chart.chart_name);
            // delete pngs and cached
            string cached_path = MainSpace.App.chartfile("NZ",chart.chart_name)+".cached";
            System.IO.File.Delete(cached_path);
            chart.cache_ready = false;
            chart.force_refresh = true;
            preprocess_chart_selected(chart);
        }
        /// <summary>
        /// Preprocess state read and written by both the caller and the worker thread.
        /// prcc_chart_next holds the chart waiting to run, prcc_pp the native handle, and
        /// prcc_status_accept tells progress callbacks whether to store their value.
        /// </summary>
        public static bool prcc_done=false;
        public static bool prcc_busy=false;    // can we run another?
        public static IntPtr prcc_pp;
        public static float prcc_status=0;
        public static bool prcc_status_accept = false;
        public static string prcc_chart_next=null;

        /// <summary>
        /// Stops any native run in progress and turns off progress updates from it. It then marks
        /// preprocessing done for a chart that is already processed or cached, and otherwise queues
        /// its name for preprocess_check.
        /// </summary>
        private static void preprocess_chart_selected(Chart chart)
        {
            lock(prcc_lock)
            {
				preprocess_abort(prcc_pp);
                prcc_status_accept = false;
                prcc_status = 0;
                if(chart.preprocessed || chart.cache_ready)
                {
                    prcc_done = true;
                }
                else
                {
                    prcc_done = false;
                    prcc_chart_next = chart.chart_name;
                }
            }
            Log.imsg("PREPROCESS: chart selected: chart={0}",chart.chart_name);
        }
        /// <summary>
        /// Meant to be polled: it starts the worker only when work is pending, no worker is busy
        /// and no native handle exists. The checks inside the lock are repeated because the flags
        /// may change between the unlocked check and the lock.
        /// </summary>
        public static void preprocess_check()
        {
            if(prcc_done)
                return;
            if(prcc_busy)
                return ;
            // start a new execution of preprocess if required
            string prcc_name = "";
            lock(prcc_lock)
            {
                if(prcc_chart_next == null)
                    return;
                if(prcc_busy || prcc_pp != IntPtr.Zero)
                    return;
                prcc_pp = preprocess_new();
                prcc_name = prcc_chart_next;
                prcc_chart_next = null;
                prcc_status = 0;
                prcc_status_accept = true;
                prcc_busy = true;
            }
            Log.imsg("PREPROCESS: chart={0} starting thread",prcc_name);
            // The worker runs off the calling thread and keeps the native handle for as long as
            // charts keep arriving in prcc_chart_next.
            MThread.Decouple(()=>{
				if(delete_cache){
					String p = MainSpace.App.chart_path2("");
					var directory = new System.IO.DirectoryInfo(p);
					var pngfiles = directory.GetFiles();
					// The counter starts at 1 and counts only deleted png files; a progress line
					// is printed at each multiple of 100.
					int n = 1;
					foreach (System.IO.FileInfo file in pngfiles)
					{
						string fn = file.Name.ToLower();
						if (!fn.Contains(".png"))
							continue;
						File.Delete (file.FullName);
						n++;
						if (n % 100 == 0)
							System.Console.WriteLine ("DELETING {0}", n);
					}

				}
                while(true)
                {
                    Log.imsg("PREPROCESS: chart={0}",prcc_name);
                    prcc_name = prcc_name.Replace("nz","NZ");
                    // Progress values are stored only while prcc_status_accept is set, so
                    // callbacks from an aborted run do not overwrite the status.
                    var status = preprocess_run_(prcc_pp, prcc_name,42, (float n,string s)=>{
                        Log.imsg("PREPROCESS: status n={0}  s={1} fname={2}",n,s,prcc_name);
                        if(!prcc_status_accept)
                            return;
                        prcc_status = n;
                    });
                    // On a status of 1 an empty ".cached" marker is created, which refolio and
                    // preprocess_chart_selected treat as cache ready, and the chart is reloaded
                    // through a refolio request.
                    if(status == 1)
                    {
                        string cached_path = MainSpace.App.chartfile("NZ",prcc_name)+".cached";
                        File.Create(cached_path);
                        Background.refolio_trigger("chart_"+prcc_name.ToLower());
                        System.Console.WriteLine("PCT = {0}",prcc_status);
                        MThread.Sleep(800);
                    }
                    lock(prcc_lock)
                    {
                        // A chart selected during the run restarts the loop on the same native
                        // handle instead of ending the worker.
                        if(prcc_chart_next != null)
                        {
                            prcc_name = prcc_chart_next;
                            prcc_chart_next = null;
                            prcc_status = 0;
                            prcc_status_accept = true;
							Log.imsg("PREPROCESS: restarting on chart:{0}",prcc_name);
                            continue;
                        }
                        // Finishing resets the status, clears busy, frees the native handle and
                        // zeroes it, so a later preprocess_check can create a new one.
                        prcc_status = 0;
                        prcc_done = true;
                        prcc_busy = false;
                        preprocess_free(prcc_pp);
                        prcc_pp = IntPtr.Zero;
						Log.imsg("PREPROCESS: complete:{0}",prcc_name);
                        break;
                    }
                }
            });
         }

        [DllImport("__Internal")]
        static extern IntPtr preprocess_new();

        [DllImport("__Internal")]
        static extern int preprocess_run(IntPtr pp,string name, int n, ProgressCallback cb, IntPtr d);

        [DllImport("__Internal")]
        static extern IntPtr preprocess_abort(IntPtr pp);

        [DllImport("__Internal")]
        static extern IntPtr preprocess_free(IntPtr pp);

        /// <summary>
        /// Cdecl signature of the native progress callback; the leading pointer is the context
        /// value passed to preprocess_run.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ProgressCallback(IntPtr d, float value, string s);

        /// <summary>
        /// Holds the managed action for the current run, because the native callback must be a
        /// static method and cannot capture it. A new run replaces it.
        /// </summary>
        private static Action<float,string> preprocess_run_action;

        public static int preprocess_run_(IntPtr pp,string name, int n, Action<float,string> action)
        {
            preprocess_run_action = action;
            // The context pointer is passed to native code but is ignored by preprocess_run_cb.
            return preprocess_run(pp,name,n,preprocess_run_cb,new IntPtr(123));
        }

        /// <summary>
        /// Static and marked for MonoPInvokeCallback so that native code can call it on iOS; it
        /// forwards progress to the stored action, or does nothing when none is set.
        /// </summary>
        [ObjCRuntime.MonoPInvokeCallback(typeof(ProgressCallback))]
        static void preprocess_run_cb(IntPtr d, float n, string s)
        {
            if(preprocess_run_action == null)
                return ;
            preprocess_run_action(n, s);
        }
        /////////////////////////////////////////////////
        // choose best chart
        public static void select_best_chart()
        {
            System.Console.WriteLine("Select BEST chart");
        }

        /// <summary>
        /// preload holds a chart that refolio created outside the folio; it is hidden and dropped
        /// at the start of the next refolio.
        /// </summary>
        private static Chart pilot_chart = null;
        private static Chart preload = null;
        public static bool show_failed = false;

        /// <summary>
        /// Elapsed milliseconds from the last run of each stage; refolio2_ms is the time of the
        /// last chart show inside refolio.
        /// </summary>
        public static long total_ms=0;
        public static long refolio_ms=0;
        public static long rechart_ms=0;
        public static long retile_ms=0;
        public static long remesh_ms=0;
        public static long refolio2_ms=0;

        ////////////////////////////////////////
        // REFOLIO
        public static bool want_pilot=false;
        /// <summary>
        /// Applies a pending refolio request once and clears the flag. A non-null
        /// refolio_wanted_chart shows that single chart and hides the other folio charts. Otherwise
        /// the set at index refolio_wanted is shown and every folio chart outside it is hidden.
        /// </summary>
        public static void refolio()
        {
            if(!SceneController.showChart)
                return;
            if(!Background.refolio_triggered)
                return;
            Background.refolio_triggered = false;

            // unpreload the chart to be preloaded
            if(preload != null)
            {
                // Done for every request, so a chart loaded outside the folio is visible only
                // until the next refolio.
                preload.hide();
                displayed_charts.Remove(preload);
                preload = null;
            }
            
            LordaRel.XP.Dbg.StopWatch sw = new LordaRel.XP.Dbg.StopWatch();

            long draw2_ms = 0;

            List<string> charts = folio_list();
            // check if we need to load a chart
            if(Background.refolio_wanted_chart != null)
            {
                // grab the chart we are going to refolio
                string want = Background.refolio_wanted_chart;
                Background.refolio_wanted_chart = null;

                // see if chart is already loaded
                Chart chart1 = null;
                // Folio names are compared case-insensitively, so "chart_nz21.kap" style requests
                // still find "NZ21.kap".
                foreach(var name in charts)
                {
                    Log.imsg("Checking {0} against {1}",want.ToLower(),name.ToLower());
                    if(want.ToLower() != name.ToLower())
                        continue;
                    chart1 = folio_set[name];
                    break;
                }

                // we need to load the chart
                if(chart1 == null)
                {
                    // could be pilot chart, always need to call it by the same name
                    if(want == "03SPPC1998.kap" || want == "03sppc1998.kap")
                    {
                        // The pilot chart is created at most once and then reused.
                        if(pilot_chart != null)
                        {
                            chart1 = pilot_chart;
                        }
                        else
                        {
                            chart1 = new Chart("03SPPC1998.kap");
                            pilot_chart = chart1;
                            Log.imsg("***** Chart load");
                        }
                    }
                }

                if(chart1 == null)
                {
                    // A name that is neither in the folio nor the pilot chart is built directly,
                    // with "nz" changed to "NZ", and kept as the preload to drop next time.
                    chart1 = new Chart(want.Replace("nz","NZ"));
                    preload = chart1;
                }

                if(chart1 == null)
                {
                    UserStatus.Report("Chart {0} could not be loaded",want);
                    Log.imsg("Chart Not Found");
                    SceneVC.instance.BeginInvokeOnMainThread(()=>{
                        ExtraUI.instance.chart_error("Local chart failed to load "+want);
                        ChartTableSelectX.start_pickmode();
                    });
                    return;
                }
                Log.imsg("Chart found:{0}",chart1.chart_name);

                // set chart ready before any processing so drawing will be sure to happen
                bool exists = System.IO.File.Exists(MainSpace.App.chartfile("NZ",chart1.chart_name)+".cached");
                // The ".cached" marker on disk marks the chart ready before it is shown. A tiled
                // chart last drawn at scale 2 or more is also refreshed.
                if(exists && !chart1.cache_ready)
                {
                    chart1.cache_ready = true;
                    if(chart1.tiled_chart!=null && chart1.tiled_chart.last_scale >= 2)
                        chart1.force_refresh = true;
                }

                // add ready chart to displayed list
                ChartTableController.grayFade = 0;
                LordaRel.XP.Dbg.StopWatch sw2 = new LordaRel.XP.Dbg.StopWatch();
                // show calls setup
                show_failed = false;
                // show_failed is cleared just before show and read right after, so only a failure
                // raised during this show reports an error and starts pick mode.
                chart1.show();
                if(show_failed)
                {
                    SceneVC.instance.BeginInvokeOnMainThread(()=>{
                        ExtraUI.instance.chart_error("Local chart show failed "+want);
                        ChartTableSelectX.start_pickmode();
                    });
                }
                draw2_ms = sw2.ElapsedMilliseconds;

                // A chart already in the list keeps its position and gets no order-front request.
                if(!displayed_charts.Contains(chart1))
                {
                    displayed_charts.Add(chart1);
                    queue.scene_change(new OrderFrontReq(chart1.chart_name));
                }

                // Example: a display scale of 2.0 gives an override of 1.8.
                chart1.scale_override = (float)Background.orientation.display_scale * 0.9f;

                // Hides every other displayed folio chart, leaving the requested chart as the only
                // folio chart on screen.
                foreach(var name in charts)
                {
                    if(want.ToLower() == name.ToLower())
                        continue;
                    Chart chart2 = folio_set[name];
                    if(!chart2.displayed())
                        continue;
                    chart2.hide();
                    displayed_charts.Remove(chart2);
                }
                // Runs after the chart is shown, so the chart can be drawn while its preprocessing
                // is queued.
                preprocess_chart_selected(chart1);
            }
            else    // this must be a set not a chart
            {
                // want_set must be a valid index into sets_names.
                int want_set = Background.refolio_wanted;
				Background.refolio_current = want_set;
                string set_name = sets_names[want_set];
                List<string> chart_list = sets_charts[set_name];
                foreach(var name in chart_list)
                {
                    Chart chart;
                    if(!folio_set.TryGetValue(name, out chart))
                        continue;
                    // Removing each set member from the name list leaves only the charts outside
                    // the set for the hide loop below.
                    charts.Remove(name);
                    // check if chart already displayed
                    if(chart.displayed())
                        continue;

                    // show other charts
                    LordaRel.XP.Dbg.StopWatch sw2 = new LordaRel.XP.Dbg.StopWatch();
                    chart.show();
                    draw2_ms = sw2.ElapsedMilliseconds;
                    displayed_charts.Add(chart);
                }
                foreach(var name in charts)
                {
                    Chart chart = folio_set[name];
                    if(!chart.displayed())
                        continue;
                    chart.hide();
                    displayed_charts.Remove(chart);
                }
            }
            refolio_ms = sw.ElapsedMilliseconds;
            refolio2_ms = draw2_ms;
        }

        ////////////////////////////////////////////////
        // touch zone chart selection
        public static List<Chart> rechart_candidates()
        {
            // Returns the folio charts, displayed or not, whose region and polygon contain the
            // view centre and whose scale pick mode accepts. The list is empty while there is no
            // orientation.
            List<Chart> candidates = new List<Chart>();
            if(Background.orientation == null)
                return candidates;
            LLPointD llpos = Background.orientation.center_llpoint;
            foreach(string name in folio_set.Keys)
            {
                Chart chart = folio_set[name];
                if(!chart.llInRegion(llpos))
                    continue;
                if(!ChartTableSelectX.scale_ok(chart))
                    continue;
                if(!chart.llInPoly(llpos))
                    continue;
                candidates.Add(chart);
            }
            return candidates;
        }
        public static List<Chart> picklist_charts()
        {
            List<Chart> candidates = rechart_candidates();
            Chart primary = primary_chart();
            // The primary chart is always offered even when it fails the candidate tests, and the
            // list is then ordered by sort_order.
            if(!candidates.Contains(primary)&&primary!=null)
                candidates.Add(primary);
            candidates.Sort ((a,b) => a.sort_order.CompareTo(b.sort_order));
            return candidates;
        }
    }

    /// <summary>
    /// Orders outlines by ascending scale, with equal scales comparing as 0.
    /// </summary>
    public class sortOnScale : IComparer<outline_specs> 
    {
        public int Compare(outline_specs a, outline_specs b)
        {
            return a.scale>b.scale? 1 : a.scale<b.scale? -1 : 0;
        }
    } 

    /// <summary>
    /// Holds chart outlines and answers which outline best covers a point once loaded is set.
    /// </summary>
    public class ChartLookup
    {
        public int item=0;
        public bool loaded=false;

        public List<outline_specs> chart_outlines = new List<outline_specs>();

        public ChartLookup()
        {
        }

        public void add(outline_specs chart)
        {
            chart_outlines.Add(chart);
        }
        public void sort()
        {
            chart_outlines.Sort (new sortOnScale());
        }
        /// <summary>
        /// Static, so they hold the point and matches of the most recent best_match call on any
        /// instance.
        /// </summary>
        public static LLPointD TreePt;
        public static List<outline_specs> Tree;
        /// <summary>
        /// Returns null until loaded. Among the outlines that match the point it returns the one
        /// with the largest scale, the earliest on ties, and the first stored outline when none
        /// match.
        /// </summary>
        public outline_specs best_match(LLPointD pt)
        {
            if(!loaded)
            {
                return null;
            }
            List<outline_specs> match = new List<outline_specs>();
            foreach(outline_specs outline in chart_outlines)
            {
                if(!outline.matches(pt))
                    continue;
                match.Add(outline);
            }
            TreePt = pt;
            Tree = match;
            if(match.Count==0)
                return chart_outlines[0];
            outline_specs gmatch= match[0];
            foreach(outline_specs outline in match)
            {
                if(outline.scale <= gmatch.scale)
                    continue;
                gmatch = outline;
            }
            return gmatch;
        }
    }
}
