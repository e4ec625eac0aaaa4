/*
 * Wraps one native chart-calibration handle for a raster chart file. The constructor loads the
 * header, calibrates the chart and reads its pixel size, then derives the lat/lon region, block
 * grid, sort key and base scale. The other instance members pass pixel/lat-lon conversions and
 * containment tests to that handle, and pass display calls to the TiledChart made first in
 * construction. The static LoadTileTexture turns a tile's position and reduction level into pixel
 * offsets and a size for the native loader. Calibration failures go into a static list rather than
 * the UI once record_fails(true) has been called.
 */
using System;
using OpenTK;
using System.Collections.Generic;
using System.IO;
using FenneRo;
using IOPath = System.IO.Path;
using IO = System.IO;
using System.Runtime.InteropServices;
using LordaRel.XP.Dbg;
using System.Text;
using OBLADOR;
using MainSpace;
using Foundation;
using UIKit;



namespace LordaRel.IOSLib
{
  public class Chart
  {

    public string chart_name;
    [UnmanagedFunctionPointerAttribute (CallingConvention.StdCall)]
    delegate void ProgressCallback (IntPtr d, int value);

    public IntPtr chartcal = IntPtr.Zero;

    public bool loaded = false;

    public bool cache_ready = false;

    public static int tile_depth = 5;
    /// <summary>
    /// Each top-level block is split into 2^(tile_depth-1) tiles per side, which is 16 for
    /// tile_depth 5. Sixteen tiles of tile_res 256 pixels give the 4096-pixel block used for block
    /// sizes and tile offsets.
    /// </summary>
    public static int tile_exp = 1 << (tile_depth - 1); // 16
    public static int tile_res = 256;
    public static int top_size = tile_exp * tile_res; // 4096
    public static float res_limit = 0.8f;

    public TiledChart tiled_chart;

    public LLRegion region;

    public int pix_width;
    public int pix_height;

    public int block_width;
    public int block_height;

    public float chart_scale;
    public float scale_override = 0;

    public double scale_base;

    public bool force_refresh = false;
    public bool preprocessed = false;
    public bool chart_bad = false;

    public Chart(string chart_name)
    {
      tiled_chart = new TiledChart(this);

      this.chart_name = chart_name;

      string chart_name2 = chart_name;

      string chart_path = App.chartfile("NZ", chart_name2);

      // This chart comes from an app resource rather than a download. Either spelling of its name
      // is normalised, and the file is copied once into the PC chart folder and loaded from there.
      if (chart_name2 == "03SPPC1998.kap" || chart_name2 == "03sppc1998.kap") {
        chart_name2 = "03SPPC1998.kap";
        string path0 = App.resource(chart_name2);

        string dest5 = App.chartfile("PC", chart_name2);


        if (!File.Exists(dest5)) {
          clib.create_path_if(dest5);
          File.Copy(path0, dest5);
        }
        chart_path = dest5;
      }


      chartcal = chartcal_new();

      // A failed header load marks the chart bad and returns, so sort_order, the sizes, the region
      // and scale_base stay unset.
      bool success = chartcal_loadHeader(chartcal, chart_path);
      if (!success) {
        chart_bad = true;

        return;
      }

      // The sort key is the scale in thousands, zero-padded to seven digits, followed by the name,
      // so string order groups by scale first. A raw scale of 50000 gives "0000050" plus the name.
      sort_order = (chartRawScale() / 1000).ToString("D7") + chart_name2;


      chartcal_calibrateChart(chartcal);

      chartcal_convert(chartcal);

      chartcal_pixDimesions(chartcal, out pix_width, out pix_height);

      // This is always one more than the number of whole blocks: 10000 pixels gives floor(2.44)+1
      // = 3, and exactly 8192 pixels also gives 3.
      block_width = (int)(Math.Floor((float)pix_width / (float)Chart.top_size) + 1);
      block_height = (int)(Math.Floor((float)pix_height / (float)Chart.top_size) + 1);

      // The region spans the top-left pixel and the (pix_width, pix_height) corner. A NaN top-left
      // is only logged, and construction continues.
      LLPointD p1 = llForChartPixel(0, 0);
      if (Double.IsNaN(p1.lat) || Double.IsNaN(p1.lon))
        Log.imsg("bad : " + chart_name2);

      LLPointD p2 = llForChartPixel(pix_width, pix_height);

      region = new LLRegion(p1.lat, p2.lat, p1.lon, p2.lon);
      verify_region(region);


      chart_scale = (float)((region.lon_max - region.lon_min) / 360.0d);
      if (chart_scale < 0.000001 || chart_scale > 1000000f) {
        Log.imsg ("AA");

        // While recording, the name is only queued in fails_list. Otherwise the error is raised
        // through BeginInvokeOnMainThread, because UIKit calls must run on the main thread.
        if (fails_recording) {
          fails_list.Add (chart_name);
        } else {
          SceneVC.instance.BeginInvokeOnMainThread (delegate {
            ExtraUI.instance.chart_error ("Calibration invalid: " + chart_name);
            Log.imsg ("Calibration invalid: " + chart_name);
          });
        }

      }

      Log.imsg ("CHART REGION {0} {1}",chart_name,region);


      // The base scale uses the longitude span of the first 4096-pixel block: circum = span/360*π,
      // then scale_base = circum/256*avsize, where avsize is the mean of the viewport width and
      // height.
      LLPointD pos1 = this.llForChartPixel (0, 0);
      LLPointD pos3 = this.llForChartPixel (Chart.top_size, Chart.top_size);
      int avsize = (SceneController.glport_size_px.width + SceneController.glport_size_px.height) / 2;
      LLRegion reg = new LLRegion (pos1.lat, pos3.lat, pos1.lon, pos3.lon);
      double circum = (reg.lon_max - reg.lon_min) / 360 * Math.PI;
      scale_base = circum / Chart.tile_res * avsize;

      cache_ready = File.Exists (chart_path + ".cached");

    }

    public LLPointD llForChartPixel(double x, double y)
    {
      double lat, lon;
      chartcal_llForChartPixel(chartcal, x, y, out lat, out lon);

      var pp = new LLPointD(lat, lon);
      return pp;
    }

    public OpenTK.Vector2d chartPixelForLL(double lat, double lon)
    {
      double x, y;
      chartcal_chartPixelForLl(chartcal, lat, lon, out x, out y);
      return new OpenTK.Vector2d(x, y);
    }


    /// <summary>
    /// When the region reaches past ±180, this shifts the longitude by 360 onto the chart's side;
    /// with lon_max 185, a point at -178 becomes 182. The point is changed in place and also
    /// returned, and out-of-range points are only logged, not clamped.
    /// </summary>
    public LLPointD llNormalise(ref LLPointD ll)
    {
      if (region.lon_max > 180 && ll.lon < 0)
        ll.lon += 360;
      if (region.lon_min < -180 && ll.lon > 0)
        ll.lon -= 360;
      if (!(-88.0d < ll.lat) || !(ll.lat < 88.0d) || !(-360.0d < ll.lon) || !(ll.lon < 360.0d)) {
        Log.imsg("**** Bad point: ", ll);
      }
      return ll;
    }

    /// <summary>
    /// This tests the rectangular lat/lon region, whereas llInPoly uses the native handle's polygon
    /// test.
    /// </summary>
    public bool llInRegion(LLPointD ll)
    {
      bool inr = region.containsPoint(ll);
      return inr;
    }

    public bool llInPoly(LLPointD ll)
    {
      bool inr = chartcal_llInPoly(chartcal, ll.lat, ll.lon);
      return inr;
    }


    /// <summary>
    /// Returns the native scale truncated to an int. The local chart_scale hides the field of the
    /// same name and leaves it unchanged.
    /// </summary>
    public int chartRawScale()
    {
      float chart_scale;
      chartcal_chartScale(chartcal, out chart_scale);
      int cs = (int)(chart_scale);
      return cs;
    }



    /// <summary>
    /// Runs the native loader on one tile of the named chart, with the tile's cache name as the
    /// output path. It returns the GLTexture created before the load.
    /// </summary>
    public static GLTexture LoadTileTexture(string name, TiledChartNode tile)
    {

      GLTexture gl_texture = null;


      int apply_fade = (SceneController.legacy_fade) ? 1 : 0;
      bool opacity_layer = false;

      string fname = App.chartfile("NZ", name);

      if (name == "03SPPC1998.kap" || name == "03sppc1998.kap")
        fname = App.chartfile("PC", "03SPPC1998.kap");

      string outfile = App.chart_path2(TiledChartNode.tilename(name, tile));

      int tile_size;
      int tile_reduction;

      Chart.reduction_to_param(tile.tile_reduction_level, out tile_size, out tile_reduction);


      // This is the tile's pixel offset within the top block, as tile_x/tot_tiles of 4096; tile 3
      // of 4 gives 3072.
      int offsetx = (int)(((float)tile.tile_x) / tile.tot_tiles * Chart.top_size);
      int offsety = (int)(((float)tile.tile_y) / tile.tot_tiles * Chart.top_size);


      gl_texture = new GLTexture((string)null);
      StopWatch sw1 = new StopWatch();
      Console.WriteLine("FILENAME={0} {1} {2} {3} {4}", fname, tile_reduction, tile_size, offsetx, offsety);
      load_bsb_fastest(fname, outfile, apply_fade,0, tile_reduction, tile_size, offsetx, offsety);

      StringBuilder status = new StringBuilder(1024);
      loader_status(status);
      sw1.consoleLog("ChartTile TileBuild w={0} :{1}ms {2}", tile_size, sw1.ElapsedMilliseconds, name);	    
      return gl_texture;
    }

    /// <summary>
    /// Doubles both the size and the reduction once per level: level 0 gives 256 and 1, and level 2
    /// gives 1024 and 4. A zero or negative level leaves 256 and 1.
    /// </summary>
    public static void reduction_to_param(int reduction_level, out int sz, out int reduction)
    {
      sz = tile_res;
      reduction = 1;
      for (int i = reduction_level; i > 0; i--) {
        sz *= 2;
        reduction *= 2;
      }
    }

    [DllImport("__Internal")]
    private static extern int forty_two();


    public bool fully_contains(Chart c2)
    {
      bool res = chartcal_fullyContains(chartcal, c2.chartcal);
      return res;
    }

    /// <summary>
    /// Retiling happens only when SceneController.retile2c is set; otherwise the queue is left as
    /// it is.
    /// </summary>
    public void retile(List<TiledChartNode> retile_queue)
    {
      if (SceneController.retile2c)
        tiled_chart.retile_new(retile_queue);
      else
        return;
    }

    public void remesh(List<TiledChartNode> remesh_queue)
    {
      tiled_chart.remesh(remesh_queue);
    }


    public void show()
    {
      tiled_chart.show();
    }
    public void hide()
    {
      tiled_chart.hide();
    }

    public void unhide()
    {
      tiled_chart.unhide();
    }

    public bool displayed()
    {
      var res = tiled_chart.displayed;
      return res;
    }

    [DllImport("__Internal")]
    private static extern int c_declination(int lon, int lat);
    /// <summary>
    /// A NaN position returns 0. Otherwise both values are truncated toward zero before the native
    /// call, so lon 174.8 and lat -41.3 are passed as 174 and -41.
    /// </summary>
    public static int variation(LLPointD pt)
    {

      if (Double.IsNaN(pt.lon) || Double.IsNaN(pt.lat)) {
        Log.imsg("Lat/lon is invalid! use variation=0!");
        return 0;
      }
      Log.imsg("Finding variation for lon={0} lat={1}", pt.lon, pt.lat);
      int res = c_declination((int)pt.lon, (int)pt.lat);
      return res;
    }

    [DllImport("__Internal", EntryPoint = "load_bsb_tile")]
    private static extern void load_bsb_tile(string name, string cache_name, int apply_fade, int nogl, int scale, int sz, int offsetx, int offsety);


    [DllImport("__Internal", EntryPoint = "load_bsb_fastest")]
    private static extern void load_bsb_fastest(string name, string cache_name, int apply_fade, int nogl, int scale, int sz, int offsetx, int offsety);

    [DllImport("__Internal", EntryPoint = "load_bsb_cacheit")]
    private static extern void load_bsb_cacheit(string name, string cache_name, int apply_fade, int nogl, int scale, int sz, int offsetx, int offsety);


    [DllImport("__Internal", EntryPoint = "loader_status")]
    private static extern void loader_status(StringBuilder status);


    [DllImport("__Internal", EntryPoint = "fcount")]
    private static extern int fcount(string name);

    /// <summary>
    /// Sets Tracer.chan1 when either longitude bound is exactly zero or infinite. It neither throws
    /// nor changes the region.
    /// </summary>
    public static void verify_region(LLRegion r)
    {
      if (r.lon_max == 0 || double.IsInfinity(r.lon_max) || r.lon_min == 0 || double.IsInfinity(r.lon_min)) {
        Tracer.chan1 = true;
      }
    }

    #region CHART CALIBRATION
    [DllImport("__Internal")]
    private static extern IntPtr chartcal_new();
    [DllImport("__Internal")]
    private static extern bool chartcal_loadHeader(IntPtr chartcal, string fname);
    [DllImport("__Internal")]
    private static extern void chartcal_calibrateChart(IntPtr chartcal);
    [DllImport("__Internal")]
    private static extern void chartcal_convert(IntPtr chartcal);

    [DllImport("__Internal")]
    private static extern void chartcal_pixDimesions(IntPtr chartcal, out int pix_width, out int pix_height);
    [DllImport("__Internal")]
    private static extern void chartcal_llForChartPixel(IntPtr chartcal, double pixx, double pixy, out double lat, out double lon);
    [DllImport("__Internal")]
    private static extern void chartcal_chartPixelForLl(IntPtr chartcal, double lat, double lon, out double pixx, out double pixy);

    [DllImport("__Internal")]
    private static extern bool chartcal_fullyContains(IntPtr chartcal, IntPtr c2);
    [DllImport("__Internal")]
    private static extern void chartcal_chartScale(IntPtr cc, out float chart_scale);

    [DllImport("__Internal")]
    private static extern bool chartcal_llInPoly(IntPtr chartcal, double lat, double lon);

    [DllImport("__Internal", EntryPoint = "forty_abort")]
    private static extern int forty_abort();

    #endregion

    public string sort_order;
    public static bool fails_recording;
    public static List<string> fails_list;

    /// <summary>
    /// Turning recording on starts a new fails_list; turning it off leaves the previous list
    /// readable.
    /// </summary>
    public static void record_fails(bool rec)
    {
      fails_recording = rec;
      if (!fails_recording)
        return;
      fails_list = new List<string>();
      
    }


    public static int call_fcount(string fld)
    {
      int res = fcount(fld);
      return res;
    }

    public static void app_abort()
    {
      forty_abort();
    }

  }


}
