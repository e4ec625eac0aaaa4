/*
 * Shows the track settings page as a table with an activity banner section, one tick group of four
 * track modes and a debug section. The table's data source takes section sizes and headers from
 * the controller's lists and asks GetCell for each cell. GetCell finds the ticked option with
 * set1_cur, which turns the two SceneController flags showTrack and track_disabled into an option
 * number from 1 to 4. Ticking a row calls set1_changed, which writes both flags back from that
 * number and then calls update_gps, which may switch GPS on or back off and shows an alert when it
 * does.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using UIKit;
using OBLADOR;

namespace LordaRel.IOSLib
{
    public class SettingsTrackVC : UIViewController
    {
		UITableView tv;

		/// <summary>
		/// Every tick cell in the group is handed this same list.
		/// </summary>
		public List<TickCell> set1 = new List<TickCell> ();

		/// <summary>
		/// Row count for each section. headers must have the same number of entries, because both
		/// lists are indexed by the same section number.
		/// </summary>
		public List<int> structure = new List<int> {
			1,	//	Mode Banner
			4,	//	Set 1
			1	//	Misc
		};

		public List<String> headers = new List<String> {
			null,
			"Track control",
			"Advanced / Debug"
		};
			
		public SettingsTrackVC() : base()
		{
		}

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();
			View.AddSubview(tv = new UITableView(View.Bounds) {
				AutoresizingMask = UIViewAutoresizing.FlexibleHeight | UIViewAutoresizing.FlexibleWidth,
				DataSource = new TableSource(this),
				Delegate = new TableDelegate()
			});
			SettingsLib.GoldTitle(NavigationController);
		}

		public override void ViewWillAppear(bool animated)
		{
			base.ViewWillAppear(animated);
            this.PreferredContentSize = ExtraUI.popover_size;
			Title = "Track Settings";
		}

		public UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath)
		{
			UITableViewCell cell = null;
			var section = indexPath.Section;
			var row = indexPath.Row;

			// Postfix decrement: each test compares the current value with zero and then lowers
			// it, so the chain matches sections 0, 1 and 2 in turn. For section 1 the first test
			// sees 1 and fails, and the second sees 0 and matches. A section with no branch, such
			// as the debug section, leaves cell null.
			if (section-- == 0)
			{
				cell = SettingsVC.mode_banner(tv);
            }
			else if (section-- == 0)
			{
				int cur = set1_cur();
				int val = 0;

				// row and val are passed by reference through each call. The first call that
				// returns true builds this row's cell, with val as the option number handed to the
				// cell and cur == val deciding whether the cell shows the tick.
				if (SettingsLib.next (ref row, cur, ref val))
					cell = TickCell.GetCell(tv).update("Tracking", "Track visible and updating", val, set1, cur == val, (int obj) => set1_changed(obj));
				else if (SettingsLib.next (ref row, cur, ref val))
					cell = TickCell.GetCell(tv).update("Visible Only", "Show track but do not update", val, set1, cur == val, (int obj) => set1_changed(obj));
				else if (SettingsLib.next (ref row, cur, ref val))
					cell = TickCell.GetCell(tv).update("Logging Only", "Add points to track but track hidden", val, set1, cur == val, (int obj) => set1_changed(obj));
				else if (SettingsLib.next (ref row, cur, ref val))
					cell = TickCell.GetCell(tv).update("Disabled", "Track hidden and not updating", val, set1, cur == val, (int obj) => set1_changed(obj));
			}

			return cell;
		}

		/// <summary>
		/// Maps the flag pair to an option number: visible and enabled gives 1, visible and
		/// disabled 2, hidden and enabled 3, hidden and disabled 4.
		/// </summary>
		int set1_cur()
		{
			if (SceneController.showTrack && !SceneController.track_disabled)
				return 1;
			else if (SceneController.showTrack && SceneController.track_disabled)
				return 2;
			else if (!SceneController.showTrack && !SceneController.track_disabled)
				return 3;
			else return 4;
		}

		/// <summary>
		/// Summary text for the main settings page, using the same flag tests as set1_cur.
		/// </summary>
		public static String SelectDescription()
		{
			if (SceneController.showTrack && !SceneController.track_disabled)
				return "Tracking";
			else if (SceneController.showTrack && SceneController.track_disabled)
				return "Visible Only";
			else if (!SceneController.showTrack && !SceneController.track_disabled)
				return "Logging Only";
			else return "Disabled";
		}

		/// <summary>
		/// Reverses set1_cur. Any number other than 1, 2 or 3 falls to the last branch, which hides
		/// and disables the track.
		/// </summary>
		void set1_changed(int val)
		{
			if (val == 1) {
				SceneController.showTrack = true;
				SceneController.track_disabled = false;			
			} else if (val == 2) {
				SceneController.showTrack = true;
				SceneController.track_disabled = true;			
			} else if (val == 3) {
				SceneController.showTrack = false;
				SceneController.track_disabled = false;			
			} else {
				SceneController.showTrack = false;
				SceneController.track_disabled = true;			
			}
			update_gps (val);
		}

		/// <summary>
		/// Records whether this instance switched GPS on, so it only switches off GPS it enabled
		/// itself. Each new page instance starts at false.
		/// </summary>
		bool gps_turned_on = false;

		/// <summary>
		/// An enabled track with GPS disabled turns GPS on and sets the marker. A disabled track
		/// with GPS on turns GPS off only while the marker is set, and then clears the marker.
		/// </summary>
		void update_gps(int val)
		{
			if ((SceneController.track_disabled == false) && SceneController.gps_disabled) {
				SettingsGpsVC.gps_required (true);
				gps_turned_on = true;
				new UIAlertView ("GPS turned on", "GPS was disabled and has been enabled, please review whether that is intended", null, "OK", null).Show ();
			}
			if (SceneController.track_disabled && (SceneController.gps_disabled == false) && gps_turned_on) {
				SettingsGpsVC.gps_required (false);
				gps_turned_on = false;
				new UIAlertView ("GPS turned off", "GPS switched off again, please review whether that is intended", null, "OK", null).Show ();
			}
		}

        class TableSource : UITableViewDataSource
        {
            SettingsTrackVC outer;
            public TableSource(SettingsTrackVC outer)
            {
                this.outer = outer;
            }

			public override nint NumberOfSections(UITableView tableView)
            {
				return outer.structure.Count;
            }

			public override nint RowsInSection(UITableView tableView, nint section)
            {
				return outer.structure [(int)section];
            }

			public override string TitleForHeader (UITableView tableView, nint section)
			{
				return outer.headers [(int)section];
			}

            public override UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath)
            {
                // A null from the controller, for rows without a branch, is replaced by a plain
                // "Other Settings" select cell, so the table is never handed a null cell.
                return outer.GetCell(tv, indexPath) ?? SelectCell.GetCell(tv).update("Other Settings", "", "", null);
            }
        }
		class TableDelegate : UITableViewDelegate
		{
			public TableDelegate()
			{
            }

			public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
			{
				UITableViewCell c = tableView.CellAt(indexPath);
				// Selection handling goes to SettingsLib, which receives the cell at the tapped
				// index path.
				if (SettingsLib.RowSelectApply (c))
                    return;
            }

			public override void WillDisplayHeaderView (UITableView tableView, UIView headerView, nint section)
			{
				SettingsLib.GrayHeader (headerView);
			}
		}

    }
}
