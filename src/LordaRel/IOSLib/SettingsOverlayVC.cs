/*
 * Builds the overlay settings table: a mode banner, a choice of underlay source, and an advanced
 * section. Choosing a source maps its option number onto SceneController's showOverlay,
 * overlayType and overlayTileSource, shows or hides the scene timescale, then triggers relayering
 * and re-embellishing. set1_cur maps that same state back to an option number so the current row
 * is ticked, and SelectDescription turns it into a one-line summary. The nested TableSource reads
 * the structure and headers lists and calls GetCell, substituting a placeholder for any null cell.
 * TableDelegate hands selections to SettingsLib.
 */
using System;
using System.Collections.Generic;
using Foundation;
using UIKit;



using OBLADOR;


namespace LordaRel.IOSLib {
    public class SettingsOverlayVC : UIViewController {
        UITableView tv;

        public List<TickCell> set1 = new List<TickCell>();

        /// <summary>
        /// Row counts per section, read by TableSource; the list length is the section count.
        /// </summary>
        public List<int> structure = new List<int> { 1, 5, 1 };
        /// <summary>
        /// One header per section; null leaves the banner section untitled.
        /// </summary>
        public List<string> headers = new List<string> { null, "Layer Source", "Advanced / Debug" };

        public SettingsOverlayVC() : base()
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

            tv = table;

            SettingsLib.GoldTitle(this.NavigationController);
        }
        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);

            // Sets the size used when this controller is shown in a popover.
            this.PreferredContentSize = ExtraUI.popover_size;

            Title = "Overlay Settings";
        }

        public UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath) {
            UITableViewCell cell = null;
            int section = indexPath.Section, row = indexPath.Row;

            // section-- compares, then decrements. For section 1 the first test sees 1 and fails,
            // and the second sees 0 and builds the source rows.
            if(section-- == 0) {
                cell = SettingsVC.mode_banner(tv);
            }
            else if(section-- == 0) {
                // cur is the option number for the live state. val is shared by reference across
                // the SettingsLib.next calls, and each TickCell is ticked when its val equals cur.
                int cur = set1_cur();
                int val = 0;
                if(SettingsLib.next(ref row, cur, ref val)) {
                    cell = TickCell.GetCell(tv).update("Disabled", "Disable underlay for improved responsiveness", val, set1, cur == val, set1_changed);
                }
                else if(SettingsLib.next(ref row, cur, ref val)) {
                    cell = TickCell.GetCell(tv).update("Google Earth", "World wide high resolution geography tiles", val, set1, cur == val, set1_changed);
                }
                else if(SettingsLib.next(ref row, cur, ref val)) {
                    cell = TickCell.GetCell(tv).update("NZ Topographic", "New Zealand 50000:1 topo maps", val, set1, cur == val, set1_changed);
                }
                else if(SettingsLib.next(ref row, cur, ref val)) {
                    cell = TickCell.GetCell(tv).update("Weather", "Weather overlay", val, set1, cur == val, set1_changed);
                }
                else if(SettingsLib.next(ref row, cur, ref val)) {
                    cell = TickCell.GetCell(tv).update("Shipping Routes", "Recent record of worldwide AIS traffic", val, set1, cur == val, set1_changed);
                }
                else if(SettingsLib.next(ref row, cur, ref val)) {
                    // This row is a SelectCell rather than a TickCell, with add_other_selected as
                    // its action.
                    cell = SelectCell.GetCell(tv).update(" + Add Other", "", "", add_other_selected);
                }
            }

            // Section 2 has no branch, so its row returns null and TableSource gives it the
            // placeholder cell.
            return cell;
        }

        /// <summary>
        /// Maps state to option numbers: hidden gives 1, tiled source 1 gives 2, source 4 gives 3,
        /// weather gives 4 and source 5 gives 5. Anything else, such as a SIMPLE layer or tile
        /// source 6, gives -1, which is outside the 1 to 6 range that set1_changed handles.
        /// </summary>
        int set1_cur() {
            if(!SceneController.showOverlay) return 1;
            else {
                if(SceneController.overlayType == LAYER_TYPE.TILED) {
                    if(SceneController.overlayTileSource == 1) return 2;
                    if(SceneController.overlayTileSource == 4) return 3;
                    if(SceneController.overlayTileSource == 5) return 5;
                }
                else if(SceneController.overlayType == LAYER_TYPE.WEATHER) return 4;
                return -1;
            }
        }
        /// <summary>
        /// Option numbers are the reverse of set1_cur, except that 6 selects tile source 6, which
        /// set1_cur does not map back. Only option 1 hides the timescale; every other value shows
        /// it.
        /// </summary>
        void set1_changed(int val) {
            OBLADOR.Log.imsg("SET1: {0} SELECTED", val);
            if(val == 1) {
                SceneController.showOverlay = false;
                SceneVC.instance.HideTimescale();

            }
            else if(val == 2) {
                SceneController.showOverlay = true;
                SceneController.overlayType = LAYER_TYPE.TILED;
                SceneController.overlayTileSource = 1;
                SceneVC.instance.ShowTimescale();
            }
            else if(val == 3) {
                SceneController.showOverlay = true;
                SceneController.overlayType = LAYER_TYPE.TILED;
                SceneController.overlayTileSource = 4;
                SceneVC.instance.ShowTimescale();
            }
            else if(val == 4) {
                SceneController.showOverlay = true;
                SceneController.overlayType = LAYER_TYPE.WEATHER;
                SceneVC.instance.ShowTimescale();
            }
            else if(val == 5) {
                SceneController.showOverlay = true;
                SceneController.overlayType = LAYER_TYPE.TILED;
                SceneController.overlayTileSource = 5;
                SceneVC.instance.ShowTimescale();
            }
            else if(val == 6) {
                SceneController.showOverlay = true;
                SceneController.overlayType = LAYER_TYPE.TILED;
                SceneController.overlayTileSource = 6;
                SceneVC.instance.ShowTimescale();
            }
            else {
                SceneController.overlayType = LAYER_TYPE.SIMPLE;
                SceneVC.instance.ShowTimescale();
            }

            // Both triggers run after every choice, once all the flags are set.
            SceneController.trigger_relayer();
            SceneController.trigger_reembelish();
        }
        /// <summary>
        /// Only logs the value it receives.
        /// </summary>
        void foo_changed(int val) {
            OBLADOR.Log.imsg("{0} SELECTED", val);
        }
        /// <summary>
        /// Action for the Add Other row; it only logs.
        /// </summary>
        void add_other_selected() {
            OBLADOR.Log.imsg("SELECTED");
        }

        /// <summary>
        /// Order matters: a hidden overlay reads "Disabled" whatever its type. A tiled layer whose
        /// source is neither 1 nor 5, for example 4 or 6, reads "NZ Topographic".
        /// </summary>
        public static string SelectDescription() {
            if(!SceneController.showOverlay) return "Disabled";
            else if(SceneController.overlayType == LAYER_TYPE.SIMPLE) return "Simple Globe";
            else if(SceneController.overlayType == LAYER_TYPE.TILED) {
                if(SceneController.overlayTileSource == 1) return "Google Earth";
                else if(SceneController.overlayTileSource == 5) return "Shipping Routes";
                else return "NZ Topographic";
            }
            else if(SceneController.overlayType == LAYER_TYPE.WEATHER) return "MetVuw weather";
            else return "UNKNOWN";
        }

        class TableSource : UITableViewDataSource {
            SettingsOverlayVC outer;
            public TableSource(SettingsOverlayVC outer) {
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
                // A null result from outer.GetCell becomes an "Other Settings" SelectCell with a
                // null action.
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
                // Selection handling lives in SettingsLib.RowSelectApply; nothing else follows
                // here.
                if(SettingsLib.RowSelectApply(cell)) {
                    return;
                }
            }
            public override void WillDisplayHeaderView(UITableView tableView, UIView headerView, nint section) {
                // Every section header is restyled through SettingsLib.GrayHeader before it is
                // shown.
                SettingsLib.GrayHeader(headerView);
            }
        }
    }
}
