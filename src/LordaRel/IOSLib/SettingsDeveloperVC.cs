/*
 * Developer page of on/off switches, each bound to a static debug flag on SceneController. GetCell
 * maps the seven rows of the single section to BoolCells. Each cell shows the flag's current value
 * and writes it back when toggled. Three switches go through methods that set the flag and then
 * trigger dependent work: re-constraining the view, reinitialising navigation, or re-embellishing
 * the scene.
 */
using System;
using System.Collections.Generic;

using Foundation;
using UIKit;

using CoreGraphics;
using FenneRo;



namespace LordaRel.IOSLib
{   public class SettingsDeveloperVC : UIViewController
    {   // TableView top level:
        /// <summary>
        /// Set at the end of ViewDidLoad.
        /// </summary>
        UITableView tv;

        // Generic description of page: ---------
        public List<int> structure = new List<int>(){7};
        /// <summary>
        /// structure has one section, so only the first entry, a null title, is used.
        /// </summary>
        public List<string> headers = new List<string>(){null,"Experimental options",};

        public SettingsDeveloperVC() {
        }

        public override void ViewDidLoad()
        {   base.ViewDidLoad();

            var tv = new UITableView(View.Bounds);
            tv.AutoresizingMask = UIViewAutoresizing.All;
            tv.DataSource = new TableSource(this);
            tv.Delegate = new TableDelegate();
            View.AddSubview(tv);

            this.tv = tv;
        }

        public override void ViewWillAppear(bool animated)
        {   // the view is about to become visible
            base.ViewWillAppear(animated);
            this.PreferredContentSize = ExtraUI.popover_size;
            this.Title = "Developer Settings";
        }

        public UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath)
        {   // This is specific to this page's viewController.
            UITableViewCell cell = null;
            int section = indexPath.Section;
            // Shifted to 1-based, so the first table row matches row == 1 and the seventh matches
            // row == 7.
            int row = indexPath.Row+1;

            if(section-- == 0) {
                if(row == 1) {
                    // The toggle handler writes the new value straight into the static flag.
                    cell = BoolCell.GetCell(tv).update("Display Triangles","Debug OpenGL mesh extents",SceneController.display_triangles,(bool val) => {
                    SceneController.display_triangles = val;
                    },null);
                } else if(row == 2) {
                    cell = BoolCell.GetCell(tv).update("Frosty left panel","Experimental",SceneController.frosty,(bool val) => {
                    SceneController.frosty = val;
                    },null);
                } else if(row == 3) {
                    cell = BoolCell.GetCell(tv).update("Legacy fade","Fade actions in CPU rather than GPU (NOT FUNCTIONAL)",SceneController.legacy_fade,(bool val) => {
                    SceneController.legacy_fade = val;
                    },null);
                } else if(row == 4) {
                    // Free rotation goes through free_rotate_action because turning it off needs
                    // extra work.
                    cell = BoolCell.GetCell(tv).update("Free rotation in spherical projection","Trackball style rotation when zoomed out",SceneController.free_rotation,free_rotate_action,null);
                } else if(row == 5) {
                    cell = BoolCell.GetCell(tv).update("Debug Status","Show resource usage in the scale / status line",SceneController.log_mem,(bool val) => {
                    SceneController.log_mem = val;
                    },null);
                } else if(row == 6) {
                    cell = BoolCell.GetCell(tv).update("Simulate GPS","...",SceneController.gps_simulate,simulate_gps_action,null);
                } else if(row == 7) {
                    cell = BoolCell.GetCell(tv).update("Test GL ES Animation","Prototyping only",SceneController.test_animate,animation_action,null);
                }
            }
             
            return cell;
        }

        /// <summary>
        /// Turning rotation off re-applies the view constraints and sets scene_dirty. Turning it on
        /// only sets the flag.
        /// </summary>
        void free_rotate_action(bool val)
        {   SceneController.free_rotation = val;
            if(SceneController.free_rotation == false) {
                TouchMove.instance.re_constrain();
                SceneController.scene_dirty = true;
            }
        }

        /// <summary>
        /// The flag is set before Navigation.reinit so the reinit sees the new value.
        /// </summary>
        void simulate_gps_action(bool val)
        {   SceneController.gps_simulate = val;
            Navigation.reinit();
        }

        /// <summary>
        /// The flag is set first, then the scene is re-embellished with it.
        /// </summary>
        void animation_action(bool val)
        {   SceneController.test_animate = val;
            SceneController.trigger_reembelish();
        }














        // Table Source: ------------------------------------------

        private class TableSource : UITableViewDataSource {
            SettingsDeveloperVC outer;

            public TableSource(SettingsDeveloperVC outer) {
                this.outer = outer;
            }
            public override nint NumberOfSections(UITableView tableView)  {return outer.structure.Count;}
            /// <summary>
            /// One section of seven rows, matching the row branches in GetCell.
            /// </summary>
            public override nint RowsInSection(UITableView tableView, nint section)  {return outer.structure[(int) section];}
            public override string TitleForHeader(UITableView tableView, nint section)  {return outer.headers[(int) section];}
            public override UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath){
            // A null from the controller is replaced by an "Empty" switch cell with no handler.
            UITableViewCell cell = outer.GetCell(tv,indexPath);
            if(cell == null)
                cell = BoolCell.GetCell(tv).update("Empty","",false,null,null);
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
        }   // end Table Delegate

    }   // end class
}   // end namespace
