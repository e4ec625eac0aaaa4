/*
 * Shows the display settings page: a banner section, a three-way tick group choosing spherical,
 * Mercator or equidistant projection, and a debug section with a latitude/longitude grid switch.
 * The data source takes section sizes and headers from structure and headers and asks GetCell for
 * each cell. The tick comes from set1_cur, which reads SceneController.screen_projection. Ticking
 * a row calls set1_changed, which stores the requested projection in
 * SceneController.changed_projection and raises SceneViewGL.flat_round_trigger. The grid switch
 * reads and writes SceneController.showLatLines through get_grid and set_grid.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using UIKit;
using OBLADOR;

namespace LordaRel.IOSLib
{

	public class SettingsUiVC : UIViewController
    {
		UITableView tv;

		public List<TickCell> set1 = new List<TickCell> ();

		/// <summary>
		/// Row count for each section. It must stay the same length as headers, and the projection
		/// count must match the branches in GetCell.
		/// </summary>
		public List<int> structure = new List<int> {
			1,	//	Mode Banner
			3,	//	Projection selection
			1	//	Misc
		};

		public List<String> headers = new List<String> {
			null,
			"Screen Projection",
			"Advanced / Debug"
		};

        public SettingsUiVC() : base()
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
			Title = "UI Settings";
		}

		public UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath)
		{
			UITableViewCell cell = null;
			var section = indexPath.Section;
			var row = indexPath.Row;

			// Postfix decrement chain: section 0 is the banner, 1 the projections and 2 the grid
			// switch. For section 2 the value tested goes 2, 1, 0, so only the third test matches.
			if (section-- == 0)
			{
				cell = SettingsVC.mode_banner(tv);
            }
			else if (section-- == 0)
			{
				int cur = set1_cur();
				int val = 0;

				// row and val are passed by reference through each call. The call that returns
				// true builds the row, and cur == val sets its tick.
				if (SettingsLib.next (ref row, cur, ref val))
					cell = TickCell.GetCell(tv).update("Spherical Projection", "Display as a rotating sphere", val, set1, cur == val, (int obj) => set1_changed(obj));
				else if (SettingsLib.next (ref row, cur, ref val))
					cell = TickCell.GetCell(tv).update("Mercator Projection", "Display as a flat chart (INCOMPLETE)", val, set1, cur == val, (int obj) => set1_changed(obj));
				else if (SettingsLib.next (ref row, cur, ref val))
					cell = TickCell.GetCell(tv).update("Equidistant Projection", "Display as a flat chart (TESTING ONLY)", val, set1, cur == val, (int obj) => set1_changed(obj));

            }
			else if (section-- == 0)
			{
				// get_grid is read once, when the cell is built. set_grid is handed over as the
				// callback for later changes.
				cell = BoolCell.GetCell(tv).update ("Lat / Lon Grid", "Show latitude / longitude grid (every 5 degrees)", get_grid (), set_grid, null);
			}

			return cell;
		}

		/// <summary>
		/// Spherical gives 1, Mercator 2 and equidistant 3. Any other projection value ticks the
		/// spherical row.
		/// </summary>
		int set1_cur()
		{
			if (SceneController.screen_projection == SCREEN_PROJECTION.SPHERICAL)
				return 1;
			else if (SceneController.screen_projection == SCREEN_PROJECTION.MERCATOR)
				return 2;
			else if (SceneController.screen_projection == SCREEN_PROJECTION.EQUIDISTANT)
				return 3;
			else return 1;
        }

		/// <summary>
		/// Writes changed_projection, not screen_projection. set1_cur and SelectDescription
		/// therefore show the new choice only once screen_projection holds that value. Numbers
		/// outside 1 to 3 change nothing.
		/// </summary>
		void set1_changed(int val)
		{
			if (val == 1) {
                SceneController.changed_projection = SCREEN_PROJECTION.SPHERICAL;
                SceneViewGL.flat_round_trigger = true;
			} else if (val == 2) {
				SceneController.changed_projection = SCREEN_PROJECTION.MERCATOR;
				SceneViewGL.flat_round_trigger = true;
			} else if (val == 3) {
				SceneController.changed_projection = SCREEN_PROJECTION.EQUIDISTANT;
				SceneViewGL.flat_round_trigger = true;
			}
        }

		/// <summary>
		/// Summary text for the main settings page. Unlike set1_cur, it reports an unrecognised
		/// projection as "Unknown" rather than as spherical.
		/// </summary>
		public static String SelectDescription()
		{
			if (SceneController.screen_projection == SCREEN_PROJECTION.SPHERICAL)
				return "Spherical";
			else if (SceneController.screen_projection == SCREEN_PROJECTION.MERCATOR)
				return "Mercator";
			else if (SceneController.screen_projection == SCREEN_PROJECTION.EQUIDISTANT)
				return "Equidistant";
			else return "Unknown";
        }

		/// <summary>
		/// Read when the grid cell is built. set_grid writes the same SceneController flag.
		/// </summary>
		public bool get_grid()
		{
			return SceneController.showLatLines;
		}

		public void set_grid(bool val)
		{
			SceneController.showLatLines = val;
		}

        class TableSource : UITableViewDataSource
        {
            SettingsUiVC outer;
            public TableSource(SettingsUiVC outer)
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
                // A null from the controller is replaced by an "Other Settings" select cell, so
                // the table always receives a cell.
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
