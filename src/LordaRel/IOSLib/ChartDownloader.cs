/*
 * Fetches chart files and prepares their tiles. Update pulls one chart from a catalog, and
 * Download fetches a single chart. Two long runs, download_all and preprocess_all, take one queued
 * item per step, and each step starts the next from its completion callback. Static flags and
 * counters hold the run state and feed the progress text. cancel_now only sets cancel_soon, which
 * each run checks before taking the next item. Preprocessing visits every tile of every listed
 * chart at tile levels 0 to 4, building each tile on a BackgroundWorker through a temporary
 * TiledChartNode.
 */
using System;
using UIKit;

using OBLADOR;
using FenneRo;
using System.Collections.Generic;
using System.ComponentModel;
using LordaRel.XP.Dbg;
using System.Xml;
using SharpCompress;
using Foundation;
using System.IO;
using MonoTouch.Dialog;
using Mylib;
using MainSpace;

namespace LordaRel.IOSLib
{
  public class ChartDownloader
  {
    /// <summary>
    /// Set by cancel_now while a run goes and checked between downloads or tiles; the run loops
    /// reset it when they stop.
    /// </summary>
    public static bool cancel_soon;
    /// <summary>
    /// Keeps the progress view open between downloads in a download_all run; download_one hides the
    /// view after a success only when this is false.
    /// </summary>
    public static bool one_no_hide;
    public static bool as_multi;

    public static bool download_all_busy;

    public static List<string> download_all_list;
    public static int download_all_tot;
    public static int download_all_n;

    public static bool preprocess_all_busy;

    public static List<string> preprocess_all_list;
    public static int preprocess_all_tot;
    public static int preprocess_all_n;
    /// <summary>
    /// Counts chart passes (one per chart per level) for the percentage; preprocess_tile_n numbers
    /// the tiles shown in the status text.
    /// </summary>
    public static int preprocess_all_n2;
    public static int preprocess_tile_n;
    public static int preprocess_tile_level;

    static preprocess_state pp;

    public ChartDownloader ()
    {
    }

    /// <summary>
    /// Reads the catalog XML from the stash folder, or downloads it and saves it there on first
    /// use. It then picks the last chart element carrying one fixed number, and downloads and
    /// extracts that chart's zip. Every chart element must have number, title and cov children,
    /// because their members are read directly; with no match it returns before any chart download.
    /// </summary>
    public static void Update ()
    {
      string xmlpath = App.stash_root + "/us_rnc.xml";

      string state = "";

      StopWatch sw = new StopWatch ();

      if (File.Exists (xmlpath)) {
        state = File.ReadAllText (xmlpath);
        sw.consoleLog ("Catalog local read sz={0} {1}ms", state.Length, sw.ElapsedMilliseconds);
      } else {
				string url = "http://www.charts.noaa.gov/RNCs/RNCProdCat.xml";
        string url_ = null;
				state = WebLib.get_web_cmd (WebHosts.url (url), out url_, false);
        sw.consoleLog ("Catalog downloaded sz={0} {1}ms", state.Length, sw.ElapsedMilliseconds);

        // write to file
        clib.string_to_file (state, xmlpath);
      }

      Log.imsg ("did it? ");
      XmlDocument xd = new XmlDocument ();
      // With a null resolver the loader fetches no external DTD or entity that the catalog refers
      // to.
      xd.XmlResolver = null;

      // read file
      xd.Load (xmlpath);

      XmlNode xx = null;

      XmlNodeList list = xd.GetElementsByTagName ("chart");
      for (int i = 0; i <= list.Count - 1; i++) {
        XmlNode node = list [i];

        XmlElement number = node ["number"];
        XmlElement zipfile = node ["zipfile_location"];
        XmlElement title = node ["title"];
        XmlElement cov = node ["cov"];
        XmlNodeList nl = cov.ChildNodes;
        int n = nl.Count;
        if (number.InnerText.Trim () == "18460") {
          xx = node;
        }
        Log.imsg ("Charting found {0} [{1}] {2}", number.InnerText.Trim (), n, title.InnerText.Trim ());
      }

      if (xx == null)
        return;


      string ckid = xx ["zipfile_location"].InnerText.Trim ();
      Log.imsg ("Attempting download of {0} ", ckid);


      // The zip is cached in the stash folder under its file name, so an existing copy skips the
      // download.
      string outdest = App.stash_root + "/" + clib.fileonly (ckid);
      StopWatch sw2 = new StopWatch ();
      if (File.Exists (outdest)) {
        sw2.consoleLog ("Chart local read sz={0} {1}ms", state.Length, sw.ElapsedMilliseconds);
      } else {
        int code;
        string msg;

        WebHelpers.get_file_sync (WebHosts.url (ckid), outdest, out code, out msg, null);
        sw.consoleLog ("Chart downloaded sz={0} {1}ms", state.Length, sw.ElapsedMilliseconds);
      }

      ZipStuff.read_rarfile (outdest);
    }

    public void Update2 ()
    {
    }

    /// <summary>
    /// The remote file name is the part of name before its first dot plus "01.KAP", so "ABC.kap"
    /// requests ABC/ABC01.KAP, while the local file keeps the original name. Status 0 is reported
    /// before the asynchronous fetch starts.
    /// </summary>
    public static void Download (string region, string name, Action<int> status_cb, Action<bool> complete_cb, Action<string> error_cb)
    {
      int sz = 0;

      status_cb.Invoke (0);
      string destpath = App.chartfile (region, name);
      clib.create_path_if (destpath);
      string[] tmp2 = name.Split (".".ToCharArray (), 2);

      string name2 = tmp2 [0];
      string name3 = name2 + "01.KAP";

			string url = string.Format ("http://charts.example/navapp/chartsets/nz/BSB_ROOT/{0}/{1}", name2, name3);


			WebHelpers.get_file_async (WebHosts.url (url), destpath, status_cb, complete_cb, error_cb);


    }

    public static void cancel_now ()
    {
      // cancel_soon becomes true only while a run is busy and false otherwise, so pressing cancel
      // while idle leaves it false. The progress view is hidden in both cases.
      cancel_soon = download_all_busy || preprocess_all_busy;
      var v = ExtraUI.instance.download_view;
      ExtraUI.instance.hide_downloading (v);
    }

    /// <summary>
    /// During download_all with n=3, tot=10 and 45%, the text reads "3 of 10 : Downloading NAME
    /// 45%". A single download reads "Downloading chart NAME 45%".
    /// </summary>
    public static void download_one (string name, Action download_success, Action download_fail)
    {

      ExtraUI.instance.show_prcctext (name, 1.0f, as_multi);
      ChartTableSelectX.sel_outline (ChartTableSelectX.DisplayState.download);
      UIView sv = ExtraUI.instance.download_view;
      
      
      Download ("NZ", name, delegate(int pct) {

        string status_text = string.Format ("Downloading chart {0}", name);

        if (download_all_busy)
          status_text = string.Format ("Downloading {0}", name);
        if (pct > 0)
          status_text += string.Format (" {0}%", pct);
        if (download_all_busy)
          status_text = string.Format ("{0} of {1} : ", download_all_n, download_all_tot) + status_text;
        ExtraUI.instance.set_prcctext (status_text);

      }, delegate(bool success) {

        if (!one_no_hide)
          ExtraUI.instance.hide_downloading (sv);
        Charting.folio_add (name, "NZ");

        download_success ();
      
      }, delegate(string err) {

        // Dropping the first 37 characters, "The remote server returned an error: ", leaves "NAME
        // : (404) Not Found.".
        string dud = "The remote server returned an error: (404) Not Found.";
        if (err.StartsWith (dud))
          err = name + " : " + err.Substring (37);
        ExtraUI.instance.download_error (err);
        Log.imsg (err);

        download_fail ();
      });
    }
    

    /// <summary>
    /// Queues each chart that has neither a chart file nor a 404 marker, so charts that failed
    /// before are not tried again. A call made while a run is busy is ignored.
    /// </summary>
    public static void download_all (Action complete_cb)
    {
      if (download_all_busy)
        return;

      var all_charts = ChartOutlines.charts ();

      List<string> down_list = new List<string> ();
      foreach (string name0 in all_charts) {
        string name = name0.Replace ("nz", "NZ");
        string path0 = App.chartfile ("NZ", name);
        if (File.Exists (path0))
          continue;
        path0 = App.chartfile_404 ("NZ", name);
        if (File.Exists (path0))
          continue;
        down_list.Add (name);
      }

      // With nothing to fetch the message shows for 2 seconds.
      if (down_list.Count == 0) {
        ExtraUI.instance.show_prcctext ("", 1.0f, as_multi);
        ExtraUI.instance.set_prcctext ("All charts already downloaded");
        UIView sv = ExtraUI.instance.download_view;
        AnimationExtensions.setTimeout (SceneVC.instance, "download_all", new Action (() => {
          ExtraUI.instance.hide_downloading (sv);
        }), 2000);
        return;
      }

      Log.imsg ("NEED {0} of {1}", down_list.Count, all_charts.Count);
      foreach (string name in down_list) {
        Log.imsg ("CHART:{0}",name);
      }

      one_no_hide = true;
      download_all_list = down_list;
      download_all_busy = true;
      download_all_tot = down_list.Count;
      download_all_n = 0;
      as_multi = true;
      download_all_run ();
    }

    /// <summary>
    /// Each step pops the head of the queue. The next step starts from the success or failure
    /// callback, so only one download is in flight at a time. IdleTimerDisabled stops the device
    /// from auto-locking until the run ends and restores the setting.
    /// </summary>
    public static void download_all_run ()
    {
      if (download_all_list.Count == 0 || cancel_soon) {
        UIView sv = ExtraUI.instance.download_view;
        ExtraUI.instance.hide_downloading (sv);
        download_all_busy = false;
        one_no_hide = false;
        cancel_soon = false;
        as_multi = false;
        UIApplication.SharedApplication.IdleTimerDisabled = false;

        return;
      }
      UIApplication.SharedApplication.IdleTimerDisabled = true;
      download_all_n++;

      string next = download_all_list [0];
      download_all_list.RemoveAt (0);

      download_one (next,
	        delegate {
          download_all_run ();

        },
	        delegate {
          // Touches the 404 marker path that download_all checks, then waits 400 ms before the
          // next item.
          clib.touch (App.chartfile_404 ("NZ", next));
          AnimationExtensions.setTimeout (SceneVC.instance, "download_all", new Action (() => {
            download_all_run ();
          }), 400);

        }
	        );
    }

    /// <summary>
    /// Queues each chart whose file is present. The total counts five passes per chart, matching
    /// levels 0 to 4 in preprocess_state.
    /// </summary>
    public static void preprocess_all (Action complete_cb)
    {

      if (preprocess_all_busy)
        return;

      var all_charts = ChartOutlines.charts ();

      List<string> down_list = new List<string> ();
      foreach (string name0 in all_charts) {
        string name = name0.Replace ("nz", "NZ");
        string path0 = App.chartfile ("NZ", name);
        if (!File.Exists (path0))
          continue;
        down_list.Add (name);
      }
      preprocess_all_list = down_list;
      // The total of five levels per chart is used only for the percentage figure.
      preprocess_all_tot = down_list.Count * 5;
      preprocess_all_n2 = 0;
      preprocess_tile_level = 1;
      preprocess_tile_n = 1;

      as_multi = true;
      preprocess_all_busy = true;
      pp = new preprocess_state ();
      preprocess_all_run ();
    }

    /// <summary>
    /// This is the cursor for the tile walk. chart and tile_level pick the current pass, ci/cj hold
    /// the row and column, and i/j are the copies read for the tile being built.
    /// </summary>
    class preprocess_state
    {
      public bool complete = false;
	    public List<string> orig_list;
      public Chart chart = null;
      public int tile_level = 0;
      public int ci = 0;
      public int cj = 0;
      public int i = 0;
      public int j = 0;
      public TiledChartNode top = null;
      public preprocess_state ()
      {

      }
      /// <summary>
      /// The first call copies the queue into orig_list and loads the first chart at (0,0). Later
      /// calls advance the column, wrap to the next row, and move to the next chart after the last
      /// row. The grid is block_width × block_height times level_to_tiles(tile_level): 3×2 blocks
      /// at 4 tiles each give 12 columns and 8 rows.
      /// </summary>
      public void next_tile ()
      {
        if (chart == null) {
          orig_list = new List<string>(preprocess_all_list);
          next_chart ();
        } else {
          int divisor = TiledEarth.level_to_tiles (tile_level);
          int nwc = chart.block_width * divisor;
          int nhc = chart.block_height * divisor;
          cj++;
          if (cj >= nwc) {
            cj = 0;
            ci++;
            if (ci >= nhc) {
              next_chart ();
            }

          }
          i = ci;
          j = cj;
          TiledChartNode p = null;
        }

      }
      /// <summary>
      /// When the list runs out, it refills from orig_list and raises tile_level, stopping once
      /// level 4 has been processed, or at once when no chart was listed.
      /// </summary>
      void next_chart ()
      {
        if (preprocess_all_list.Count == 0) {
          if (tile_level >= 4 || orig_list.Count == 0) {
            complete = true;
            return;
          }
          tile_level++;
          preprocess_all_list = new List<string>(orig_list);
        }
        string name = preprocess_all_list [0];
        preprocess_all_list.RemoveAt (0);
        chart = Charting.folio_set [name];
        // A null folio entry ends the whole walk, not just this chart.
        if (chart == null) {
          Log.imsg ("Dud");
          complete = true;
          return;
        }
        ci = 0;
        cj = 0;
        preprocess_all_n2++; 
      }
    }

    /// <summary>
    /// The cursor is advanced before the check, so an exhausted or cancelled walk stops without
    /// building a further tile. Each tile's worker completion calls back here.
    /// </summary>
    public static void preprocess_all_run ()
    {
      pp.next_tile ();
      if (pp.complete || cancel_soon) {
        preprocess_all_busy = false;
        cancel_soon = false;
        as_multi = false;
        UIApplication.SharedApplication.IdleTimerDisabled = false;
        return;
      }
      UIApplication.SharedApplication.IdleTimerDisabled = true;

      preprocess_all_n++;
      preprocess_one (delegate {
        preprocess_all_run ();

      });
    }

    /// <summary>
    /// Uses the same setup as preprocess_all, but keeps only the chart whose name equals the
    /// primary chart's name after nz is mapped to NZ.
    /// </summary>
    public static void preprocess_one ()
    {
      if (preprocess_all_busy)
        return;

      Chart primary = Charting.primary_chart ();
      var all_charts = ChartOutlines.charts ();

      List<string> down_list = new List<string> ();
      foreach (string name0 in all_charts) {
        string name = name0.Replace ("nz", "NZ");
        string path0 = App.chartfile ("NZ", name);
        if (!File.Exists (path0))
          continue;
        if (primary.chart_name != name)
          continue;
        down_list.Add (name);
      }
      preprocess_all_list = down_list;
      preprocess_all_tot = down_list.Count * 5;
      preprocess_all_n2 = 0;
      preprocess_tile_level = 1;
      preprocess_tile_n = 1;

      as_multi = true;
      preprocess_all_busy = true;
      pp = new preprocess_state ();
      preprocess_all_run ();
    }

    public static void preprocess_one (Action preprocess_success)
    {
      preprocess_tile_n++;

      // preprocess_all_tot is nonzero here, because an empty list marks the state complete before
      // any tile is requested. With 2 charts the total is 10, so three chart passes show 30%.
      int pct = (preprocess_all_n2 * 100) / preprocess_all_tot;
      string status_text = string.Format ("Tile level {0} #{5} : {1} : {4}%", pp.tile_level, pp.chart.chart_name, preprocess_all_n, preprocess_all_tot,pct,preprocess_tile_n);

      ExtraUI.instance.show_prcctext (status_text, 1.0f, as_multi);
      ExtraUI.instance.set_prcctext (status_text);


      // A temporary node with its own TiledChart is built at the current level's reduction from
      // pp.j and pp.i. pretile runs on the worker, and the next step starts from
      // RunWorkerCompleted.
      TiledChartNode dummy = new TiledChartNode (pp.chart, new TiledChart (pp.chart), null,pp.chart.chart_name, TiledChart.level_to_reduction (pp.tile_level), pp.j, pp.i);

      BackgroundWorker worker = new BackgroundWorker ();
      worker.WorkerReportsProgress = true;
      worker.DoWork += new DoWorkEventHandler (
        (object sender, DoWorkEventArgs args) => {
        dummy.pretile ();
      }
        );

        worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler (
        (object sender, RunWorkerCompletedEventArgs e) => {
        preprocess_success ();

      }
        );


      worker.RunWorkerAsync ();

    }
  }
}
