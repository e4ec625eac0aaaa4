/*
 * AIS settings screen, shown as a grouped table whose shape comes from two lists. structure gives
 * the row count for each section, and headers gives each section's title, where null means no
 * header. GetCell fills the cells it knows, and any cell it leaves null becomes a generic "Other
 * Settings" row. Row taps are passed to SettingsLib.RowSelectApply.
 */
using CoreGraphics;
using Foundation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UIKit;

namespace LordaRel.IOSLib
{
    public class SettingsAisVC : UIViewController
    {
        UITableView tv;

        public SettingsAisVC()
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Built as a local and stored in the field only at the end of setup.
            var tv = new UITableView(View.Bounds);
            tv.AutoresizingMask = UIViewAutoresizing.FlexibleDimensions;
            tv.DataSource = new TableSource(this);
            tv.Delegate = new TableDelegate();
            View.AddSubview(tv);

            SettingsLib.GoldTitle(NavigationController);

            this.tv = tv;
        }

        /// <summary>
        /// Two sections with one row each. Adding a section means extending both this list and
        /// headers.
        /// </summary>
        public List<int> structure = new List<int> { 1, 1 };
        public List<string> headers = new List<string> { null, "Advanced / Debug" };

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);

            PreferredContentSize = ExtraUI.popover_size;
            Title = "AIS Settings";
        }

        public UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath)
        {
            UITableViewCell cell = null;

            var section = indexPath.Section;
            var row = indexPath.Row;

            // The post-decrement compares the section first and then subtracts one, so each
            // else-if tests the next section. Section 0 is the mode banner, and section 1 is
            // handled by the next branch.
            if (section-- == 0)
            {
                cell = SettingsVC.mode_banner(tv);
            }
            else if (section-- == 0)
            {
                // Row 0 of the advanced section leaves cell as null, so the source fills it with
                // the fallback row.
                if(row == 0)
                {
                }
            }

            return (cell);
        }

        /// <summary>
        /// Returns a fixed summary text for this screen.
        /// </summary>
        public static string SelectDescription()
        {
            string val;

            val = "AIS??";
            return val;
        }

        class TableSource : UITableViewDataSource
        {
            SettingsAisVC outer;

            public TableSource(SettingsAisVC outer)
            {
                this.outer = outer;
            }

            public override nint NumberOfSections(UITableView tableView)
            {
                return outer.structure.Count;
            }

            public override nint RowsInSection(UITableView tableView, nint section)
            {
                return outer.structure[(int)section];
            }

            public override string TitleForHeader(UITableView tableView, nint section)
            {
                return (outer.headers[(int)section]);
            }

            public override UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath)
            {
                // A null result from the controller becomes a generic select cell labelled "Other
                // Settings".
                var cell = outer.GetCell(tv, indexPath);
                if(cell == null)
                {
                    cell = SelectCell.GetCell(tv).update("Other Settings", "", "", null);
                }
                return cell;
            }
        }

        class TableDelegate : UITableViewDelegate
        {
            public TableDelegate()
            {
            }

            public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
            {
                var cell = tableView.CellAt(indexPath);
                if (SettingsLib.RowSelectApply(cell))
                    return;
            }

            public override void WillDisplayHeaderView(UITableView tableView, UIView headerView, nint section)
            {
                SettingsLib.GrayHeader(headerView);
            }
        }
    }
}
