using System;
using System.Collections.Generic;

using Foundation;
using UIKit;

using CoreGraphics;
using FenneRo;
using OBLADOR;
using LordaRel.XP;


namespace LordaRel.IOSLib
{   public class SettingsGpsVC : UIViewController
    {   // TableView top level:
        UITableView tv;

        // The groups of tick boxes: -----------
        public List<TickCell> set1 = new List<TickCell>();  // To be populated
        // Generic description of page: ---------
        public List<int> structure = new List<int>(){1,4,1,1};
        /// <summary>
        /// There are four sections: the banner, the location sources, a spacer SplitCell, and a
        /// fourth section that falls back to the TableSource placeholder.
        /// </summary>
        public List<string> headers = new List<string>(){null,"Location Source",null,null};

        public SettingsGpsVC() {
        }

        public override void ViewDidLoad()
        {   base.ViewDidLoad();

            var tv = new UITableView(View.Bounds);
            tv.AutoresizingMask = UIViewAutoresizing.All;
            tv.DataSource = new TableSource(this);
            tv.Delegate = new TableDelegate();
            View.AddSubview(tv);
            SettingsLib.GoldTitle(this.NavigationController);

            this.tv = tv;
        }

        public override void ViewWillAppear(bool animated)
        {   // the view is about to become visible
            base.ViewWillAppear(animated);
            this.PreferredContentSize = ExtraUI.popover_size;
            this.Title = "GPS Settings";
        }

        public UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath)
        {   // This is specific to this page's viewController.
            UITableViewCell cell = null;
            int section = indexPath.Section;
            int row = indexPath.Row;

            if(section-- == 0) {
                cell = SettingsVC.mode_banner(tv);
            } else if(section-- == 0) {
                int cur_val = set1_cur();    
                int val_i = 0;
                if(SettingsLib.next(ref row, cur_val, ref val_i)) {
                    cell = TickCell.GetCell(tv).update("Disabled","GPS powered off",val_i,set1,cur_val==val_i,set1_changed);
                } else if(SettingsLib.next(ref row, cur_val, ref val_i)) {
                    cell = TickCell.GetCell(tv).update("Internal GPS","Uses a lot of power, reducing battery life",val_i,set1,cur_val==val_i,set1_changed);
                } else if(SettingsLib.next(ref row, cur_val, ref val_i)) {
                    cell = TickCell.GetCell(tv).update("Internal GPS (power saving)","Only update location every 10 minutes",val_i,set1,cur_val==val_i,set1_changed);
                } else if(SettingsLib.next(ref row, cur_val, ref val_i)) {
                    cell = TickCell.GetCell(tv).update("WIFI Location Source","Use NMEA location source on WIFI",val_i,set1,cur_val==val_i,set1_changed);
                }
            } else if(section-- == 0) {
                cell = SplitCell.GetCell(tv).update();
            }
             
            return cell;
        }   // end GetCell

        public static string SelectDescription()
        {   // A terse string to go right of headers + tag in main SettingsVC tableview.
            // Shows only two states, because the power-saving and WIFI options are never stored.
            return (SceneController.gps_disabled)? "Disabled" : "Internal GPS (power hungry)";
        }

        int set1_cur()
        {   // This is a global setting, stored in a static. Passed by reference into select.
            // one of {-1, 0, or 1-based}
            return (SceneController.gps_disabled == false)? 2 : 1;
        }

        /// <summary>
        /// Options 3 and 4 only show an alert and leave gps_disabled unchanged, yet
        /// Navigation.reinit still runs for every choice.
        /// </summary>
        void set1_changed(int val)
        {   if(val == 1) {                  /* "Disabled" */
                SceneController.gps_disabled = true;
            } else if(val == 2) {           /*   "Internal GPS" */
                SceneController.gps_disabled = false;
            } else if(val == 3) {           /*   "Internal GPS (power saving)" */
                unimplemented();
            } else {                        /*   "WIFI Location Source" */
                unimplemented();
            }
            Navigation.reinit();
        }

        void unimplemented()
        {   new UIKit.UIAlertView("Not yet implemented","",null,"OK").Show();
        }

        /// <summary>
        /// This overrides the user's setting both ways: if the gps is required it is enabled, and
        /// if not it is disabled, even when the user had chosen to keep it on. reinit runs only
        /// when the flag actually changes.
        /// </summary>
        public static void gps_required(bool required)
        {   if(required && SceneController.gps_disabled) {
                /* need gps for a function the user has activated, but their settings  */
                /* have disabled the gps. We have to override their setting to        */
                /* get things to work, until they stop using the given function.       */
                SceneController.gps_disabled = false;
                Navigation.reinit();
            }
            if(!SceneController.gps_disabled && !required) {
                /* No function is using the gps, so cut-back/disable it               */
                SceneController.gps_disabled = true;
                Navigation.reinit();
            }           
        }










        // Table Source: ------------------------------------------

        private class TableSource : UITableViewDataSource {
            SettingsGpsVC outer;

            public TableSource(SettingsGpsVC outer) {
                this.outer = outer;
            }
            public override nint NumberOfSections(UITableView tableView)  {return outer.structure.Count;}
            public override nint RowsInSection(UITableView tableView, nint section)  {return outer.structure[(int) section];}
            public override string TitleForHeader(UITableView tableView, nint section)  {return outer.headers[(int) section];}
            public override UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath){
            UITableViewCell cell = outer.GetCell(tv,indexPath);
            if(cell == null)
                cell = SelectCell.GetCell(tv).update("Other Settings","","",null);
            return cell;
            }
        }   // end Table Source

        // Table Delegate: ----------------------------------------
        
        private class TableDelegate : UITableViewDelegate {
            public TableDelegate() {}
            public override nfloat GetHeightForRow(UITableView tableView, NSIndexPath indexPath)
            {   if(indexPath.Section == 2) {
                    return 22;  /* Split cell */
                } else {
                    return 44;
                }
            }
            public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
            {   UITableViewCell cell = tableView.CellAt(indexPath);
                if(SettingsLib.RowSelectApply(cell))
                    return;
            }
            public override void WillDisplayHeaderView(UITableView tableView, UIKit.UIView headerView, nint section)
            {   SettingsLib.GrayHeader(headerView);
            }
        }   // end Table Delegate

    }   // end class
}   // end namespace
