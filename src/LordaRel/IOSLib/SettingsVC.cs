/*
 * Shows the top-level settings page: an activity banner, then rows that each open a sub-page for
 * one layer or feature, with a short summary of that feature's current setting. GetCell builds
 * each row with a callback that pushes a new sub-page through Push. When this page appears again
 * after a sub-page, update_sel_cells asks sel_value for fresh summaries, which come from the
 * sub-pages' static SelectDescription methods. mode_banner is static, so the sub-pages reuse the
 * same banner cell. A Done button is added only after show_close has been called, and the button
 * hands this page to the dismiss callback.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using UIKit;
using OBLADOR;

namespace LordaRel.IOSLib
{
    public class SettingsVC : UIViewController
    {
		UITableView tv;

        /// <summary>
        /// Row count for each section. GetCell and sel_value hard-code the same row numbers, so
        /// changing a count means changing both.
        /// </summary>
        public List<int> structure = new List<int> {
			1,	//	Mode Banner
			3,	//	Chart / layer selection
            5,	//	Function layers - location, ais, marks, track, weather
            5	//	Other settings
        };

        /// <summary>
        /// Indexed by the same section number as structure, so the two lists must stay the same
        /// length.
        /// </summary>
        public List<String> headers = new List<String> {
			null,
            "Chart / Layer Selection",
            "Navigation",
            "Other"
        };

        public SettingsVC() : base()
        {
        }

		/// <summary>
		/// Copies this page's content size to the child before pushing it. The sub-pages shown here
		/// also set their own size from ExtraUI.popover_size when they appear.
		/// </summary>
		private void Push(UIViewController vc)
		{
			vc.PreferredContentSize = PreferredContentSize;
			NavigationController.PushViewController(vc, true);
		}

		/// <summary>
		/// Read in ViewWillAppear, so show_close must be called before the page appears.
		/// </summary>
		bool want_close;		// show a close button?
		/// <summary>
		/// Must be assigned whenever show_close is used, because the Done button invokes it
		/// directly.
		/// </summary>
		public Action<SettingsVC> dismiss;			//	Callback function

		public void show_close()
		{
			want_close = true;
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
			Title = "Settings";
			// Refreshes summaries that a sub-page may have changed, then clears the row highlight
			// left by the tap that opened the sub-page.
			update_sel_cells ();
			if (tv.IndexPathForSelectedRow != null) tv.DeselectRow (tv.IndexPathForSelectedRow, true);
			buttonsBothBars ();
		}

		void buttonsBothBars()
		{
			// Without show_close nothing is added, and any existing right bar items stay as they
			// are.
			if (!want_close) return;

			UIBarButtonItem done = new UIBarButtonItem ("Done", UIBarButtonItemStyle.Plain, null);
			done.Clicked += (object sender, EventArgs e) => { dismiss (this); };
			// Replaces the right bar items on each appearance, so repeated appearances don't stack
			// Done buttons.
			this.NavigationItem.RightBarButtonItems = new [] { done };
        }

		public UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath)
		{
			UITableViewCell cell = null;
			var section = indexPath.Section;
			// Rows are numbered from 1 here. Sections stay zero-based and are consumed by the
			// postfix decrement chain below.
			var row = indexPath.Row + 1;

			// Each test compares and then decrements, so index 0 is the banner, 1 the chart/layer
			// rows, 2 navigation and 3 other.
			if (section-- == 0)
			{
				cell = mode_banner(tv);
            }
			else if (section-- == 0)
			{
				if (row == 1)
					cell = SelectCell.GetCell(tv).update("Underlay", "Background display where there are no charts", sel_value(indexPath), () => underlay_options());
				else if (row == 2)
					cell = SelectCell.GetCell(tv).update("Marine Charts", "Primary navigation layer", sel_value(indexPath), () => chart_options());
				else if (row == 3)
					cell = SelectCell.GetCell(tv).update("Overlay", "Optional display over navigation charts", sel_value(indexPath), () => overlay_options());
            }
			else if (section-- == 0)
			{
				if (row == 1)
					cell = SelectCell.GetCell(tv).update("Location (GPS)", "Show current location", sel_value(indexPath), () => gps_options());
				else if (row == 2)
					cell = SelectCell.GetCell(tv).update("Vessel Track", "Your movement history", sel_value(indexPath), () => track_options());
				else if (row == 3)
					cell = SelectCell.GetCell(tv).update("Marks and Waypoints", "Show your points of interest ", sel_value(indexPath), () => marks_options());
				else if (row == 4)
					cell = SelectCell.GetCell(tv).update("AIS", "Display the vessels around you", sel_value(indexPath), () => ais_options());
				else if (row == 5)
					cell = SelectCell.GetCell(tv).update("Weather", "Opions for weather information", sel_value(indexPath), () => weather_options());
			}
			else if (section-- == 0)
			{
				// In this section only row 2 gets a summary from sel_value. Trip's lookup returns
				// "", the Downloads row passes "" directly, and the Version row shows
				// app_version_short.
				if (row == 1)
					cell = SelectCell.GetCell(tv).update("Trip", "", sel_value(indexPath), () => trip_options());
				else if (row == 2)
					cell = SelectCell.GetCell(tv).update("UI Options", "", sel_value(indexPath), () => ui_options());
				else if (row == 3)
					cell = SelectCell.GetCell(tv).update("Downloads and Caching", "", "", () => caching_manage());
				else if (row == 4)
					cell = NoSelectCell.GetCell(tv).update ("Version", "", VeltaZa.veltaza.app_version_short (), null);
				else if (row == 5)
					cell = SelectCell.GetCell(tv).update("DEVT", "", "", developer_options);
			}

			return cell;
		}

		void update_sel_cells()
		{
			// Only visible select cells are refreshed. Cells scrolled into view later get their
			// value when GetCell builds them.
			foreach (var c in tv.VisibleCells) {
				SelectCell c2 = c as SelectCell;
				if (c2 == null) continue;
				var ip = tv.IndexPathForCell(c2);
				c2.update_value (sel_value (ip));
			}
        }

		/// <summary>
		/// Converts both indices to 1-based numbers to match GetCell. For example, index path
		/// section 2, row 1 becomes section 3, row 2, the Vessel Track row, answered by
		/// SettingsTrackVC.SelectDescription. Any unmatched row gives "".
		/// </summary>
		string sel_value(NSIndexPath ip)
		{
			int section = ip.Section + 1;
			int row = ip.Row + 1;

			if (section == 2) {
				if (row == 1) return SettingsUnderlayVC.SelectDescription();
				if (row == 2) return SettingsChartVC.SelectDescription();
				if (row == 3) return SettingsOverlayVC.SelectDescription();
			} else if (section == 3) {
				if (row == 1) return SettingsGpsVC.SelectDescription();
				if (row == 2) return SettingsTrackVC.SelectDescription();
				if (row == 3) return SettingsMarksVC.SelectDescription();
				if (row == 4) return SettingsAisVC.SelectDescription();
				if (row == 5) return SettingsWeatherVC.SelectDescription();
			} else if (section == 4) {
				if (row == 2) return SettingsUiVC.SelectDescription();
            }
			return "";
        }
        
		void underlay_layer(bool val)
		{
			SceneController.showUnderlay = val;
			SceneController.trigger_relayer ();
			warn_nolayers ();
        }

		void chart_layer(bool val)
		{
			SceneController.showChart = val;
			warn_nolayers ();
        }

		void overlay_layer(bool val)
		{
			SceneController.showOverlay = val;
			SceneController.trigger_relayer ();
			warn_nolayers ();
        }

		/// <summary>
		/// Each options method pushes a fresh instance, so per-instance sub-page state, such as
		/// SettingsTrackVC's GPS marker, starts over each time.
		/// </summary>
		void underlay_options()
		{
			Push (new SettingsUnderlayVC ());
        }

		void chart_options()
		{
			Push (new SettingsChartVC ());
		}

		void overlay_options()
		{
			Push (new SettingsOverlayVC ());
		}

		void gps_options()
		{
			Push (new SettingsGpsVC ());
		}

		void track_options()
		{
			Push (new SettingsTrackVC ());
		}

		void marks_options()
		{
			Push (new SettingsMarksVC ());
		}

		void ais_options()
		{
			Push (new SettingsAisVC ());
		}

		void weather_options()
		{
			Push (new SettingsWeatherVC ());
		}

		void trip_options()
		{
			Push (new TripVC ());
		}

        void ui_options()
        {
            Push(new SettingsUiVC());
        }

		void developer_options()
		{
			Push (new SettingsDeveloperVC ());
		}

		void caching_manage()
		{
			Push (new SettingsCachingVC ());
		}

		/// <summary>
		/// Shows the alert only when underlay, chart and overlay are all hidden.
		/// </summary>
		void warn_nolayers()
		{
			if (SceneController.showUnderlay || SceneController.showChart || SceneController.showOverlay)
				return;
					
			new UIAlertView ("No chart / layer displayed", "That's a bit boring! You probably want to turn one on.", null, "OK", null).Show ();
        }

		/// <summary>
		/// Builds the banner from the current activity name. The name "None" gives "No activity
		/// selected", and any other name X gives "X" in quotes followed by "activity selected".
		/// </summary>
		public static UITableViewCell mode_banner (UITableView tableView)
		{
			string tit;
            string cur = Activities.activity_curname();
            if (cur == "None")
                tit = "No activity selected";
            else
                tit = "\"" + cur + "\" activity selected";
            return InfoCell.GetCell(tableView).update(tit, "");
        }

        class TableSource : UITableViewDataSource
        {
            SettingsVC outer;
            public TableSource(SettingsVC outer)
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
				// A null from the controller is replaced by an "Empty" switch cell, so the table
				// always receives a cell.
				return outer.GetCell(tv, indexPath) ?? BoolCell.GetCell(tv).update("Empty", "", false, null, null);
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
				// index path. That cell's callback then pushes the matching sub-page.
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
