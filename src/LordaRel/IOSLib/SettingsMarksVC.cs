/*
 * Builds a three-section marks settings table: a mode banner, a choice between hiding all marks
 * and showing test marks, and a switch for rapid-label test mode. The view controller holds the
 * row layout in structure and headers and builds cells in GetCell. The nested TableSource and
 * TableDelegate read those fields and forward to it. Every choice writes static SceneController
 * flags and sets scene_dirty. ViewDidLoad must run before set_testmode, because set_testmode
 * reloads the table stored in tv.
 */
using System;
using System.Collections.Generic;
using Foundation;
using UIKit;


namespace LordaRel.IOSLib {
    public class SettingsMarksVC : UIViewController {
        UITableView tv;

        /// <summary>
        /// Passed to both tick cells in the second section, so the two choices share one list.
        /// </summary>
        public List<TickCell> set1 = new List<TickCell>();

        /// <summary>
        /// Row count per section, read by TableSource; the list length is the section count. Any
        /// row that GetCell has no branch for comes back null.
        /// </summary>
        public List<int> structure = new List<int> { 1, 2, 1 };
        /// <summary>
        /// One header per section; null leaves the banner section untitled.
        /// </summary>
        public List<string> headers = new List<string> { null, "Showing Marks", "Advanced / Debug" };


        public SettingsMarksVC() : base()
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            var table = new UITableView(this.View.Bounds)
            {
                AutoresizingMask = UIViewAutoresizing.FlexibleHeight |
               UIViewAutoresizing.FlexibleWidth,
                DataSource = new TableSource(this),
                Delegate = new TableDelegate(),
            };

            this.View.AddSubview(table);

            SettingsLib.GoldTitle(this.NavigationController);

            tv = table;
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);

            this.PreferredContentSize = ExtraUI.popover_size;

            Title = "Marks Settings";
        }
        public UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath) {
            UITableViewCell cell = null;
            int section = indexPath.Section, row = indexPath.Row;

            // Post-decrement compares first, then lowers section, so each else-if tests the next
            // index. For section 2 the tests see 2, then 1, then 0, and the third branch runs.
            if(section-- == 0) {
                cell = SettingsVC.mode_banner(tv);
            }
            else if(section-- == 0) {
                // val starts at 0 and is passed by reference with row, so each SettingsLib.next
                // call continues from where the previous one left them. A row is ticked when its
                // val equals cur.
                int cur = set1_cur();
                int val = 0;
                if(SettingsLib.next(ref row, cur, ref val)) {
                    cell = TickCell.GetCell(tv).update("None", "Hide all marks", val, set1, cur == val, set1_changed);
                }
                else if(SettingsLib.next(ref row, cur, ref val)) {
                    cell = TickCell.GetCell(tv).update("Test Marks", "Show all test marks", val, set1, cur == val, set1_changed);
                }
            }
            else if(section-- == 0) {
                if(indexPath.Row == 0) {
                    // The switch is off unless labels are showing and tap_type is 2. Toggling it
                    // runs set_testmode.
                    cell = BoolCell.GetCell(tv).update("Rapid Labels", "Test mode to quicky define multiple marks (not saved)", get_testmode(), set_testmode, null);
                }
            }

            return cell;
        }

        /// <summary>
        /// tap_type 2 is checked first, so it wins whatever showLabels holds.
        /// </summary>
        public static string SelectDescription() {
            if(SceneController.tap_type == 2) return "Rapid Add (Test Marks)";
            if(SceneController.showLabels) return "Test Marks";
            else return "Disabled";
        }

        /// <summary>
        /// Returns 1 when marks are hidden and 2 when shown, the same values set1_changed accepts.
        /// </summary>
        int set1_cur() {
            if(SceneController.showLabels) return 2;
            else return 1;
        }
        /// <summary>
        /// Any other value leaves showLabels alone but still marks the scene dirty.
        /// </summary>
        void set1_changed(int val) {
            if(val == 1) SceneController.showLabels = false;
            else if(val == 2) SceneController.showLabels = true;
            SceneController.scene_dirty = true;
        }

        public bool get_testmode() {
            return SceneController.showLabels && SceneController.tap_type == 2;
        }
        /// <summary>
        /// Turning the mode off only resets tap_type to 0, so labels stay visible. The reload
        /// redraws the tick rows, which read showLabels.
        /// </summary>
        public void set_testmode(bool val) {
            if(val) {
                SceneController.showLabels = true;
                SceneController.tap_type = 2;
            }
            else {
                SceneController.tap_type = 0;
            }
            SceneController.scene_dirty = true;
            tv.ReloadData();
        }

        class TableSource : UITableViewDataSource {
            SettingsMarksVC outer;
            public TableSource(SettingsMarksVC outer) {
                this.outer = outer;
            }

            public override nint NumberOfSections(UITableView tableView)
            {
                nint retval = outer.structure.Count;
                return retval;
            }

            public override nint RowsInSection(UITableView tableView, nint section) {
                nint retval = outer.structure[(int)section];
                return retval;
            }

            public override string TitleForHeader(UITableView tableView, nint section) {
                string retval = outer.headers[(int)section];
                return retval;
            }

            public override UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath)
            {
                // A null cell, such as one for a row GetCell does not build, becomes an "Other
                // Settings" row with a null action.
                var ret_val = outer.GetCell(tv, indexPath);
                if(ret_val == null) {
                    ret_val = SelectCell.GetCell(tv).update("Other Settings", "", "", null);
                }
                return ret_val;
            }
        }
        class TableDelegate : UITableViewDelegate {
            public TableDelegate() { }
            public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
            {
                var cell = tableView.CellAt(indexPath);
                // Selection handling lives in SettingsLib.RowSelectApply; nothing else runs here,
                // whatever it returns.
                if(SettingsLib.RowSelectApply(cell)) {
                    return;
                }
            }
            public override void WillDisplayHeaderView(UITableView tableView, UIView headerView, nint section) {
                SettingsLib.GrayHeader(headerView);
            }
        }
    }
}
