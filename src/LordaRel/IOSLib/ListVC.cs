/*
 * Left-side panel that lists chart sets with a checkmark beside the active one and lets the user
 * pick exactly one. Selection state lives in the static chart_enabled list, which is shared by the
 * table source and the table delegate. A pick goes through select_set, which triggers the named
 * background set and flips the viewport-limits flag. The controller also marks the scene dirty. A
 * left swipe or the close action asks ExtraUI to hide the panel.
 */
using System;
using System.Collections.Generic;
using Foundation;
using UIKit;
using OBLADOR;
using MonoTouch.Dialog;
using CoreGraphics;

namespace LordaRel.IOSLib
{
    [Register("ListVC")]
    public class ListVC : UIViewController
    {
	    ExtraUI extraUI;
        /// <summary>
        /// Points to the most recently constructed ListVC, so that other code can reach the live
        /// panel.
        /// </summary>
        public static ListVC instance;
        UIToolbar tb;
        UIView tbc;

        [Outlet]
        UIButton CloseButton { get; set; }

        public List<string> chart_names = new List<string> { "aa", "bb", "aa", "bb", "aa", "bb", "aa", "bb", "aa", "bb", "aa", "bb" };

	    public ListVC(ExtraUI extraUI) : base ("ListVC", null)
	    {
            instance = this;
		    this.extraUI = extraUI;
	    }

        static bool UserInterfaceIdiomIsPhone
        {
            get { return UIDevice.CurrentDevice.UserInterfaceIdiom == UIUserInterfaceIdiom.Phone; }
        }

	    public override void DidReceiveMemoryWarning()
	    {
		    base.DidReceiveMemoryWarning();
	    }

        private UITableView tv;

	    public override void ViewDidLoad()
	    {
		    base.ViewDidLoad();

            var r = new MonoTouch.Dialog.Section();
            for (int i = 0; i < 20; i++)
            {
                var s1 = new StyledStringElement("Item " + i);
                s1.TextColor = UIColor.White;
                s1.BackgroundColor = UIColor.Clear;
                r.Add(s1);
            }

            tv = new UITableView();
            tv.AutoresizingMask = UIViewAutoresizing.FlexibleDimensions;
            // Delegate is assigned after Source, so the delegate role passes to TableDelegate. Row
            // taps are therefore handled there.
            tv.Source = new TableSource(this);
            tv.Delegate = new TableDelegate(this);
            tv.Frame = new CGRect(0, 0, View.Frame.Width, View.Frame.Height);

            UILabel headerView;
            headerView = new UILabel(new CGRect(0, 0, View.Frame.Width, 26));
            headerView.Text = "Chart Sets";
            headerView.BackgroundColor = UIColor.FromRGBA(255, 255, 255, 128);

            tv.TableHeaderView = headerView;

            View.AddSubview(tv);

            tv.BackgroundColor = UIColor.Clear;
            tv.SeparatorColor = UIColor.DarkGray;
            
            var giveClose = new UISwipeGestureRecognizer(
                (_) => {
                    CloseAction(null);
                }
            );
            giveClose.Direction = UISwipeGestureRecognizerDirection.Left;
            View.AddGestureRecognizer(giveClose);
	    }

        /// <summary>
        /// One flag per row, and the table assumes Charting.sets_names has no more entries than
        /// this list.
        /// </summary>
        static public List<bool> chart_enabled = new List<bool>() { false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false };

        public class TableSource : UITableViewSource {
            ListVC outer;
            UIImage checkbox;

            public TableSource(ListVC vc)
            {
                var checkPath = XEnv.PathForResource("checkmark.png");
                checkbox = UIImage.LoadFromData(NSData.FromFile(checkPath));

                outer = vc;
            }

            public override nint RowsInSection (UITableView tableView, nint section)
            {
                return Charting.sets_names.Count;
            }

            /// <summary>
            /// Builds a new cell for every call instead of reusing one. The checkmark accessory is
            /// hidden unless that row's flag is set.
            /// </summary>
            public override UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath)
            {
                UITableViewCell cell = new UITableViewCell (UITableViewCellStyle.Default, "mycell");
                cell.TextLabel.TextColor = UIColor.Black;
                cell.AccessoryView = new UIImageView(checkbox);
                cell.AccessoryView.Frame = new CGRect(0, 0, 25, 25);
                cell.TextLabel.Text = Charting.sets_names[indexPath.Row];
                cell.AccessoryView.Hidden = !chart_enabled[indexPath.Row];

                cell.BackgroundColor = UIColor.Clear;
                return cell;
            }

            public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
            {
                chart_enabled[indexPath.Row] = true;
            }
        }

        class TableDelegate : UITableViewDelegate
        {
            ListVC outer;

            public TableDelegate(ListVC vc)
            {
                outer = vc;
            }

            /// <summary>
            /// Makes the choice exclusive by setting only the tapped row's flag. It reloads the
            /// table to refresh the checkmarks, and the select-then-animated-deselect step briefly
            /// flashes the row. Finally it applies the set and marks the scene for redraw.
            /// </summary>
            public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
            {
                for(int i = 0; i < ListVC.chart_enabled.Count; i++)
                {
                    ListVC.chart_enabled[i] = (i == indexPath.Row);
                }
                tableView.ReloadData();

                tableView.SelectRow(indexPath, false, UITableViewScrollPosition.None);
                tableView.DeselectRow(indexPath, true);
                outer.select_set(indexPath.Row);

                SceneController.scene_dirty = true;
            }
        }

        void ReleaseDesignerOutlets()
        {
        }

        [Action("CloseAction:")]
        void CloseAction(NSObject sender)
        {
            extraUI.LeftPanelHide();
        }

        [Action("menuAction:")]
        void menuAction(NSObject sender)
        {
            // Requires the sender to be a UIButton. Its Tag picks the menu entry to run.
            extraUI.MenuAction((int)((sender as UIButton).Tag));
        }

        /// <summary>
        /// Row index n triggers "set_n", so row 3 gives "set_3". Row 10 is the only row that turns
        /// viewport limits on.
        /// </summary>
        void select_set(int value)
        {
            Background.refolio_trigger("set_" + value);
            if (value == 10)
                SceneController.viewportLimits = true;
            else
                SceneController.viewportLimits = false;
        }

        void apply_overlay()
        {
            // In frosty mode a toolbar's layer is put behind every subview, with a 50 % dark tint
            // layer inside it. Otherwise a background image is stretched to fill the view.
            if(SceneController.frosty)
            {
                tb = new UIToolbar(View.Bounds);
                View.Layer.InsertSublayer(tb.Layer, 0);
                var backgroundColor = UIColor.FromRGBA((nfloat)(0.13), (nfloat)(0.14), (nfloat)(0.15), (nfloat)(1.0));

                tbc = new UIView(View.Bounds);
                tbc.Opaque = false;
                tbc.Alpha = (nfloat)(0.5);
                tbc.BackgroundColor = backgroundColor;

                tb.BarTintColor = backgroundColor;
                tb.Layer.InsertSublayer(tbc.Layer, 1);
            }
            else
            {
                UIImageView imv = new UIImageView(View.Bounds);
                imv.Image = UIImage.FromFile("bkg-left-panel.png");
                imv.AutoresizingMask = UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleHeight | UIViewAutoresizing.FlexibleLeftMargin | UIViewAutoresizing.FlexibleRightMargin | UIViewAutoresizing.FlexibleTopMargin | UIViewAutoresizing.FlexibleBottomMargin;
                View.InsertSubview(imv, 0);
            }
        }

	    public override void ViewDidLayoutSubviews()
	    {
		    base.ViewDidLayoutSubviews ();

		    // tb and tbc exist only after apply_overlay has run with frosty set, so they are
		    // checked before use.
		    if (SceneController.frosty && tb != null && tbc != null)
		    {
			    tb.Frame = View.Frame;
			    tbc.Frame = View.Frame;
		    }
	    }

        public override void ViewDidDisappear(bool animated)
        {
            base.ViewDidDisappear(animated);
        }
    }
}
