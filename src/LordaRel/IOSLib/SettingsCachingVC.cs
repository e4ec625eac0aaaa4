/*
 * Shows how much storage each on-device cache uses and lets the user delete chart display tiles.
 * ViewDidLoad builds a table whose data source asks GetCell for every row. calc_all then starts
 * three background scans that fill the count and size fields and reload the table on the main
 * thread. Each tile delete first asks for confirmation, then hides its button and sets its static
 * deleting flag so the row reads "deleting...". It removes the matching PNG tiles off the main
 * thread, rescans, and restores the button and flag on the main thread. chart_tile_level splits
 * chart tiles into level 0 and all other levels.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Foundation;
using UIKit;

using CoreGraphics;
using FenneRo;
using LordaRel;
using LordaRel.VeltaZa;
using LordaRel.XP;


namespace LordaRel.IOSLib
{   public class SettingsCachingVC : UIViewController
    {   // TableView top level:
        /// <summary>
        /// Kept so the scan and delete callbacks can reload the table. It is only assigned at the
        /// end of ViewDidLoad.
        /// </summary>
        UITableView tv;

        /// <summary>
        /// Row count of each section, in order: downloaded charts, chart display tiles, geo tiles.
        /// The data source reads it for section and row counts, so it must agree with the row
        /// branches in GetCell.
        /// </summary>
        public List<int> structure = new List<int>(){2,3,2};
        /// <summary>
        /// Section titles, one per entry in structure; TitleForHeader indexes this list by section
        /// number.
        /// </summary>
        public List<string> headers = new List<string>(){"","","",};

        /// <summary>
        /// Each is set by GetCell to the cell it last built for that row. The delete callbacks hide
        /// and show the buttons of chart_cache_cell2 and chart_cache_cell3, so those rows must have
        /// been built before their Delete is tapped.
        /// </summary>
        public CollapseCell chart_cache_cell;
        public CollapseCell geo_cache_cell;
        public CollapseCell chart_dl_cell;
        public ButtonCell chart_cache_cell2;
        public ButtonCell chart_cache_cell3;

        // Additional state:
        long    chart_count1 = 0;
        /// <summary>
        /// Totals written by the calc_ methods on a background thread and read by GetCell. chart_*1
        /// hold level-0 tiles and chart_*2 all other tiles. charts_*1 hold downloaded KAP files and
        /// geo_*1 geo tiles. Sizes are in bytes.
        /// </summary>
        long    chart_size1 = 0;
        long    chart_count2 = 0;
        long    chart_size2 = 0;
        long    charts_count1 = 0;
        long    charts_size1 = 0;
        long    geo_count1 = 0;
        long    geo_size1 = 0;
        /// <summary>
        /// Static, so the "deleting..." state is shared by every instance of this page and still
        /// shows if the page is reopened while a delete runs.
        /// </summary>
        static bool deleting_cache2 = false;
        static bool deleting_cache1 = false;

        public SettingsCachingVC() {
        }

        public override void ViewDidLoad()
        {   base.ViewDidLoad();

            var tv = new UITableView(View.Bounds);
            tv.AutoresizingMask = UIViewAutoresizing.All;
            // The data source holds this controller to read structure, headers and GetCell.
            tv.DataSource = new TableSource(this);
            tv.Delegate = new TableDelegate();
            View.AddSubview(tv);
            // Turned off so taps reach the Delete buttons in the cells without the scroll view's
            // touch delay.
            tv.DelaysContentTouches = false;
            SettingsLib.GoldTitle(this.NavigationController);
            this.tv = tv;

            // Runs after tv is assigned, because each scan reloads the table when it finishes;
            // until then every count shows as zero.
            calc_all();
        }

        public override void ViewWillAppear(bool animated)
        {   // the view is about to become visible
            base.ViewWillAppear(animated);
            // Sets the size used when this page is shown in a popover.
            this.PreferredContentSize = ExtraUI.popover_size;
            this.Title = "Caching";
        }

        public UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath)
        {   // This is specific to this page's viewController.
            UITableViewCell cell = null;
            int section = indexPath.Section;

            // Each test compares and then decrements, so the first branch takes section 0 and the
            // second takes section 1. For example, section 2 fails twice, becomes 0, and matches
            // the third.
            if(section-- == 0) {
                if(indexPath.Row == 0) {
                    string info = (structure[0]==1)? "calculating..." : "";
                    info = "";
                    cell = CollapseCell.GetCell(tv).update("Downloaded Charts","Actual Chart Source files",info,null);
                    chart_dl_cell = cell as CollapseCell;
                } else if(indexPath.Row == 1) {
                    // Size is shown in whole megabytes by integer division, so 2,500,000 bytes
                    // displays as 2MB.
                    string count = String.Format("{0}files, {1}MB",charts_count1,charts_size1/1000000);
                    cell = ButtonCell.GetCell(tv).update("NZ Charts (KAP raster)",count,"Delete",delete_chart_dl);
                }
            } else if(section-- == 0) {
                if(indexPath.Row == 0) {
                    string info = (structure[1]==1)? "calculating..." : "";
                    info = "";
                    cell = CollapseCell.GetCell(tv).update("Chart Display Tiles","Discardable tiles generated for rapid display",info,delete_chart_cache1);
                    chart_cache_cell = cell as CollapseCell;
                } else if(indexPath.Row == 1) {
                    // While a level-0 delete is running, the "deleting..." text below replaces the
                    // count.
                    string count = String.Format("{0}files, {1}",chart_count1,veltaza.int_pretty(chart_size1));
                    if(deleting_cache1) count = "deleting...";
                    cell = ButtonCell.GetCell(tv).update("NZ Charts : Top level tiles",count,"Delete",delete_chart_cache1);
                    chart_cache_cell2 = cell as ButtonCell;
                } else if(indexPath.Row == 2) {
                    string count = String.Format("{0}files, {1}",chart_count2,veltaza.int_pretty(chart_size2));
                    if(deleting_cache2) count = "deleting...";
                    cell = ButtonCell.GetCell(tv).update("NZ Charts : Other tiles",count,"Delete",delete_chart_cache2);
                    chart_cache_cell3 = cell as ButtonCell;
                }
            } else if(section-- == 0) {
                if(indexPath.Row == 0) {
                    string info = (structure[2]==1)? "calculating..." : "";
                    info = "";
                    cell = CollapseCell.GetCell(tv).update("Geo Tiles","Downloaded geography layer tiles",info,cached_geography);
                    geo_cache_cell = cell as CollapseCell;
                } else if(indexPath.Row == 1) {
                    string count = String.Format("{0}files, {1}",geo_count1,veltaza.int_pretty(geo_size1));
                    cell = ButtonCell.GetCell(tv).update("Google Earth and NZTopo tiles",count,"Delete",delete_geo_cache);
                }
            }
             
            // Null for any row not handled above; TableSource then supplies a placeholder cell.
            return cell;
        }   // end GetCell

        public static string SelectDescription()
        {   // A terse string to go right of headers + tag in main SettingsVC tableview.
            return "CACHING??";
        }


        // These things are only on settings page: -----------------

        void delete_chart_cache2()
        {   Dlg.ConfirmDelete("Delete intermediate chart tiles",
                              "These get regenerated as needed, and are ok to remove to recover space.",
                              (bool ok) => {
            if(!ok) return;

            // The flag, hidden button and reload come first, so the row shows "deleting..." before
            // any file is touched.
            deleting_cache2 = true;
            chart_cache_cell3.button.Hidden = true;
            tv.ReloadData();

            // Deletion runs off the main thread so scanning and deleting many tiles does not block
            // the UI.
            MThread.Decouple( () => {
                string dir_path = MainSpace.App.chart_path2("");
                DirectoryInfo d = new DirectoryInfo(dir_path);
                FileInfo[] infos = d.GetFiles();
                foreach(FileInfo f in infos) {
                    string name = f.Name.ToLower();
                    if(!name.Contains(".png"))
                        continue;
                    // Level-0 tiles are kept. Every other name is deleted, including names with
                    // fewer than three underscores, which give -1.
                    if(chart_tile_level(name) == 0)
                        continue;
                    File.Delete(f.FullName);
                }

                // Recounts on this background thread before the reload, so the row shows the new
                // totals.
                calc_chart_tile_size();

                // UIKit may only be touched on the main thread, so the button, flag and reload are
                // restored there.
                BeginInvokeOnMainThread( () => {
                    chart_cache_cell3.button.Hidden = false;
                    deleting_cache2 = false;
                    tv.ReloadData();
                });
            }, 100);

            }); // end confirm delete . . . 
        }

        void delete_geo_cache()
        {   Dlg.ConfirmDelete("Remove Google and NZTopo tiles",
                              "Do not delete these if you want geo tiles to be available offline!",
                              (bool ok) => {
            if(!ok) return;

            Dlg.Alert("Deletion Unimplemented","",null);

            }); // end confirm delete . . . 

        }

        void cached_geography()
        {
        }
        void downloaded_charts()
        {
        }

        public enum CACHE_TYPE {CHART_DL,CHART_TILE,GEO_TILE}
        delegate void calc_fn();

        /// <summary>
        /// Each scan is scheduled separately with its own delay argument, and each reloads the
        /// table when done.
        /// </summary>
        void calc_all()
        {
            recalc(CACHE_TYPE.CHART_DL, calc_chart_dl_size, 150);
            recalc(CACHE_TYPE.CHART_TILE, calc_chart_tile_size, 200);
            recalc(CACHE_TYPE.GEO_TILE, calc_geo_tile_size, 300);
        }

        /// <summary>
        /// Runs calc through MThread.Decouple with the given delay, then reloads the table on the
        /// main thread so GetCell reads the new fields.
        /// </summary>
        void recalc(CACHE_TYPE type, calc_fn calc, int delay)
        {   MThread.Decouple( () => {
                calc();
                this.BeginInvokeOnMainThread( () => {
                    tv.ReloadData();
                });
            }, delay);
        }

        /// <summary>
        /// Counts only the top level of the chart tile folder. Names are lowercased, so ".png"
        /// matches in any case.
        /// </summary>
        void calc_chart_tile_size()
        {   string dir_path = MainSpace.App.chart_path2("");
            DirectoryInfo d = new DirectoryInfo(dir_path);
            FileInfo[] infos = d.GetFiles();

            long count1 = 0;    //  level 0 tiles
            long size1 = 0;     //  level 0 tiles
            long count2 = 0;    //  other tiles
            long size2 = 0;     //  other tiles

            foreach(FileInfo f in infos) {
                string name = f.Name.ToLower();
                if(!name.Contains(".png"))
                    continue;
                if(chart_tile_level(name) == 0) {
                    count1++;
                    size1 += f.Length;
                } else {
                    count2++;
                    size2 += f.Length;
                }
            }

            // The fields are written only after the loop, so a reload during the scan shows the
            // previous totals rather than a running count.
            this.chart_count1 = count1;
            this.chart_size1 = size1;
            this.chart_count2 = count2;
            this.chart_size2 = size2;
        }

        void delete_chart_dl()
        {   Dlg.ConfirmDelete("Remove charts from device",
                              "Do not delete these if you want charts to be available offline!",
                              (bool ok) => {
            if(!ok) return;

            Dlg.Alert("Chart download and deletion unimplemented","",null);

            }); // end confirm delete . . . 
        }

        /// <summary>
        /// Mirror of delete_chart_cache2 for level-0 tiles, using the cell2 button and
        /// deleting_cache1.
        /// </summary>
        void delete_chart_cache1()
        {   Dlg.ConfirmDelete("Delete top level chart tiles",
                              "These are slow to generate and do not take up much space. Generally they should not be deleted.",
                              (bool ok) => {
            if(!ok) return;

            deleting_cache1 = true;
            chart_cache_cell2.button.Hidden = true;
            tv.ReloadData();

            MThread.Decouple( () => {
                string dir_path = MainSpace.App.chart_path2("");
                DirectoryInfo d = new DirectoryInfo(dir_path);
                FileInfo[] infos = d.GetFiles();
                foreach(FileInfo f in infos) {
                    string name = f.Name.ToLower();
                    if(!name.Contains(".png"))
                        continue;
                    // The inverse of the filter in delete_chart_cache2: only level-0 tiles are
                    // deleted here.
                    if(chart_tile_level(name) != 0)
                        continue;
                    File.Delete(f.FullName);
                }

                calc_chart_tile_size();

                BeginInvokeOnMainThread( () => {
                    chart_cache_cell2.button.Hidden = false;
                    deleting_cache1 = false;
                    tv.ReloadData();
                });
            }, 100);

            }); // end confirm delete . . . 
        }

        // These things get calced once on showing settings page:

        void calc_chart_dl_size()
        {   
            string dir_path = MainSpace.App.resource("/");
            // Creates the resource folder first so GetFiles has a directory to list.
            FenneRo.clib.create_path_if(dir_path);
            DirectoryInfo d = new DirectoryInfo(dir_path);
            FileInfo[] infos = d.GetFiles();

            long count1 = 0;
            long size1 = 0;

            foreach(FileInfo f in infos) {
                string name = f.Name.ToLower();
                // Matched with Contains, so any name holding ".kap" anywhere is counted.
                if(!name.Contains(".kap"))
                    continue;
                count1++;
                size1 += f.Length;
            }

            this.charts_count1 = count1;
            this.charts_size1 = size1;
        }

        int chart_tile_level(string name)
        {   // Return level given a tile name:
            // The level is the text between the second and third underscore. For "x_y_3_7_2.png",
            // pos1 is 3 and pos2 is 5, so Substring(4,1) gives "3".
            int pos1 = GetNthIndex(name,'_', 2);
            int pos2 = GetNthIndex(name,'_', 3);
            // -1 marks a name with fewer than three underscores, and callers treat it like any
            // non-zero level.
            if(pos1 == -1 || pos2 == -1)
                return -1;
            return clib.atoi(name.Substring(pos1+1, pos2-pos1-1));
        }

        /// <summary>
        /// n is 1-based. The result is -1 when fewer than n matches exist, and also when n is 0 or
        /// less, because count is at least 1 when compared. For example, ("a_b_c", '_', 2) returns
        /// 3.
        /// </summary>
        public int GetNthIndex(string s, char t, int n)
        {   // https://stackoverflow.com/questions/237015/index-of-nth-occurrence-of-a-character
            // Think this returns index of nth occurance . . of a letter.
            int count = 0;
            for(int i=0; i < s.Length; i++) {
                if(s[i] == t) {
                    count++;
                    if (count == n)
                        return i;
                }
            }
            return -1;
        }

        void calc_geo_tile_size()
        {
            // Counts every file in this folder whatever its extension, unlike the chart scans.
            string dir_path = MainSpace.App.data_path+"/"+"Library/Caches/Pictures.MonoTouch.Dialog/";
            FenneRo.clib.create_path_if(dir_path);
            DirectoryInfo d = new DirectoryInfo(dir_path);
            FileInfo[] infos = d.GetFiles();

            long count1 = 0;
            long size1 = 0;

            foreach(FileInfo f in infos) {
                count1++;
                size1 += f.Length;
            }

            this.geo_count1 = count1;
            this.geo_size1 = size1;
        }






        // Table Source: ------------------------------------------

        private class TableSource : UITableViewDataSource {
            /// <summary>
            /// The controller whose lists and GetCell this data source reads.
            /// </summary>
            SettingsCachingVC outer;

            public TableSource(SettingsCachingVC outer) {
                this.outer = outer;
            }
            public override nint NumberOfSections(UITableView tableView)  {return outer.structure.Count;}
            /// <summary>
            /// Rows come straight from structure, so GetCell must handle that many rows per
            /// section.
            /// </summary>
            public override nint RowsInSection(UITableView tableView, nint section)  {return outer.structure[(int) section];}
            public override string TitleForHeader(UITableView tableView, nint section)  {return outer.headers[(int) section];}
            public override UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath){
            // A null from the controller is replaced by a plain "Other Settings" cell, since
            // UITableView needs a cell for every row.
            UITableViewCell cell = outer.GetCell(tv,indexPath);
            if(cell == null)
                cell = SelectCell.GetCell(tv).update("Other Settings","","",null);
            return cell;
            }
        }   // end Table Source

        // Table Delegate: ----------------------------------------
        
        private class TableDelegate : UITableViewDelegate {
            public TableDelegate() {}
            public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
            {   UITableViewCell cell = tableView.CellAt(indexPath);
                // The tapped cell is handed to SettingsLib.RowSelectApply.
                if(SettingsLib.RowSelectApply(cell))
                    return;
            }
            public override void WillDisplayHeaderView(UITableView tableView, UIKit.UIView headerView, nint section)
            {   SettingsLib.GrayHeader(headerView);
            }
            /// <summary>
            /// Every row is 44 points tall.
            /// </summary>
            public override nfloat GetHeightForRow(UITableView tableView, NSIndexPath indexPath)
            {   return (indexPath.Row == 0)? 44 : 44;
            }
        }   // end Table Delegate

    }   // end class
}   // end namespace
