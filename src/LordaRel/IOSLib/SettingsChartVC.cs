/*
 * Settings page that chooses which chart set the map displays. structure and headers drive a table
 * with a mode banner, a group of tick cells for the chart sets, and a debug section. GetCell
 * builds each row, and set1_changed turns the chosen value into the static
 * SceneController.showChart and Charting.want_pilot flags. SelectDescription supplies the summary
 * for the main settings list and derives it from showChart alone.
 */
using System;
using System.Collections.Generic;

using Foundation;
using UIKit;

using CoreGraphics;
using FenneRo;
using OBLADOR;
using LordaRel.XP;


namespace LordaRel.IOSLib
{   public class SettingsChartVC : UIViewController
    {   // TableView top level:
        UITableView tv;

        // The groups of tick boxes: -----------
        public List<TickCell> set1 = new List<TickCell>();  // To be populated
        // Generic description of page: ---------
        public List<int> structure = new List<int>(){1,4,1};
        /// <summary>
        /// The null titles leave sections 0 and 2 without header text. There is one entry per
        /// section of structure {1,4,1}.
        /// </summary>
        public List<string> headers = new List<string>(){null,"Chart Sets","Advanced / Debug",};

        public SettingsChartVC() {
        }

        public override void ViewDidLoad()
        {   base.ViewDidLoad();

            var tv = new UITableView(View.Bounds);
            tv.AutoresizingMask = UIViewAutoresizing.All;
            tv.DataSource = new TableSource(this);
            tv.Delegate = new TableDelegate();
            View.AddSubview(tv);

            this.tv = tv;
            SettingsLib.GoldTitle(this.NavigationController);
        }

        public override void ViewWillAppear(bool animated)
        {   // the view is about to become visible
            base.ViewWillAppear(animated);
            this.PreferredContentSize = ExtraUI.popover_size;
            this.Title = "Chart Settings";
        }

        public UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath)
        {   // This is specific to this page's viewController.
            UITableViewCell cell = null;
            int section = indexPath.Section;
            int row = indexPath.Row;

            // The same compare-then-decrement test as elsewhere: section 0 is the banner and
            // section 1 the chart sets. Section 2 matches neither, so the data source falls back
            // to its placeholder cell.
            if(section-- == 0) {
                cell = SettingsVC.mode_banner(tv);
            } else if(section-- == 0) {
                int cur_val = set1_cur();    
                int val_i = 0;
                // Each branch calls SettingsLib.next with the row and a running val_i, and the
                // first call to return true picks the cell. val_i is then the value that cell
                // reports to set1_changed.
                if(SettingsLib.next(ref row, cur_val, ref val_i)) {
                    // Every tick cell gets the shared set1 list and set1_changed, and
                    // cur_val==val_i decides which one starts ticked.
                    cell = TickCell.GetCell(tv).update("Disabled","Disable chart to just use underlay / overlay layers",val_i,set1,cur_val==val_i,set1_changed);
                } else if(SettingsLib.next(ref row, cur_val, ref val_i)) {
                    cell = TickCell.GetCell(tv).update("NZ KAP Raster charts","Subset of New Zealand raster charts",val_i,set1,cur_val==val_i,set1_changed);
                } else if(SettingsLib.next(ref row, cur_val, ref val_i)) {
                    cell = TickCell.GetCell(tv).update("Pilot Chart","South Pacific Pilot chart",val_i,set1,cur_val==val_i,set1_changed);
                } else if(SettingsLib.next(ref row, cur_val, ref val_i)) {
                    cell = SelectCell.GetCell(tv).update(" + Add Other","","",add_other_selected);
                }
            }
             
            return cell;
        }   // end GetCell

        int set1_cur()
        {   // This is a global setting, stored in a static. Passed by reference into select box.
            // Returns 1 while charts are hidden, which is the value set1_changed maps to
            // "Disabled", and -1 otherwise.
            return (SceneController.showChart == false)? 1 : -1;
        }

        public static string SelectDescription()
        {   // A terse string to go right of headers + tag in main SettingsVC tableview.
            // Any state with showChart true is reported as "NZ KAP Raster", including the pilot
            // chart choice.
            return (SceneController.showChart == false)? "Disabled" : "NZ KAP Raster";
        }

        /// <summary>
        /// Value 1 hides the chart, value 2 shows the KAP charts, and value 3 shows the pilot
        /// chart. Any other value changes nothing.
        /// </summary>
        void set1_changed(int val)
        {   Log.imsg("SET1: {0} SELECTED",val);
            if(val == 1) {
                SceneController.showChart = false;
                Charting.want_pilot = false;
            } else if(val == 2) {
                SceneController.showChart = true;
                Charting.want_pilot = false;
            } else if(val == 3) {
                SceneController.showChart = true;
                Charting.want_pilot = true;
                // Passes the pilot chart's KAP file name to Background.refolio_trigger.
                Background.refolio_trigger("chart_03SPPC1998.kap");
            }
        }

        void add_other_selected()
        {   Log.imsg("SELECTED");
        }












        // Table Source: ------------------------------------------

        private class TableSource : UITableViewDataSource {
            SettingsChartVC outer;

            public TableSource(SettingsChartVC outer) {
                this.outer = outer;
            }
            public override nint NumberOfSections(UITableView tableView)  {return outer.structure.Count;}
            /// <summary>
            /// Row counts come from structure, so section 1 shows the four chart set rows.
            /// </summary>
            public override nint RowsInSection(UITableView tableView, nint section)  {return outer.structure[(int) section];}
            public override string TitleForHeader(UITableView tableView, nint section)  {return outer.headers[(int) section];}
            public override UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath){
            // A null from the controller becomes a plain "Other Settings" cell.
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
        }   // end Table Delegate

    }   // end class
}   // end namespace
