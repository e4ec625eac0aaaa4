/*
 * Shows the current activity as a one-section, four-row table inside a navigation stack.
 * ViewDidLoad fetches the current activity and builds the table. The table's data source reads
 * section and row counts from structure and headers, asks GetCell for each row, and substitutes an
 * "Empty" cell when GetCell returns null. Two of the rows open sub-settings screens by pushing new
 * controllers at the same preferred size.
 */
using System;
using System.Collections.Generic;
using Foundation;
using UIKit;
using CoreFoundation;
using OBLADOR ;

namespace LordaRel.IOSLib {
	public class ActivityOptionsVC : UIViewController {
		UITableView tv;
		/// <summary>
		/// structure gives the row count for each section and headers gives one title for each
		/// section. TableSource indexes both by section, so the two lists must have the same
		/// length.
		/// </summary>
		public List<int>	structure = new List<int> { 4 };
		public List<string> headers   = new List<string> { null };
		Activity activity;

		//
		//	Constructor 
		//
		public ActivityOptionsVC ()
		{
		}
		void Push(UIViewController vc)
		{
			// Copying the size makes pushed screens keep the popover's current dimensions.
			vc.PreferredContentSize = this.PreferredContentSize;
			NavigationController.PushViewController(vc, true);
		}

		//
		//	LifeCycle    
		//
		public override void ViewDidLoad()
		{
			base.ViewDidLoad();
			// This needs a current activity: when activity_cur is -1, the list indexer in
			// activity_find throws.
			activity = Activities.activity_find(Activities.activity_cur());
			UITableView tv = new UITableView(View.Bounds);
			tv.AutoresizingMask = UIViewAutoresizing.FlexibleHeight | UIViewAutoresizing.FlexibleWidth;
			tv.DataSource = new TableSource (this);
			tv.Delegate = new TableDelegate();
			View.AddSubview(tv);
			// The table is stored in the field so that ViewWillAppear and update_sel_cells can
			// reach it.
			this.tv = tv;
			//	setup
			SettingsLib.ColoredTitle(NavigationController, UIColor.FromRGBA(155, 187, 255, 255));
		}
		
		public override void ViewWillAppear(bool animated)
		{
			base.ViewWillAppear(animated);
			//
			PreferredContentSize = ExtraUI.popover_size;
			Title = "Activity Options";
			update_sel_cells();
			// Clears the row highlight left over when returning from a pushed screen.
			if (tv.IndexPathForSelectedRow != null) tv.DeselectRow(tv.IndexPathForSelectedRow, true);
		}
		//
		//	TABLE 
		//
		public UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath)
		{
			UITableViewCell cell = null;
			// rowm is 1-based. section-- tests the original value and then decrements it, so only
			// section 0 produces cells and every other section returns null.
			int section = indexPath.Section, rowm = indexPath.Row + 1;
			if (section-- == 0) {
				//
				if (rowm == 1) {
					cell = TextCell.GetCell(tv).update(
						"Activity", 
						"", 
						activity.displayName, 
						() => underlay_options());
				}
				if (rowm == 2) {
					cell = CommentCell.GetCell(tv).update(
						"Comment", 
						"", 
						"Do a variety of stuff!!",
						() => chart_options());
				}
				if (rowm == 3) {
					cell = NoSelectCell.GetCell(tv).update(
						"What is important for this activity...", 
						"",
						"",
						null);
				}
				if (rowm == 4) {
					cell = NoSelectCell.GetCell(tv).update(
						"Settings choosing this activity will update...", 
						"",
						"",
						null);
				}
			}
			return cell;
		}
		private string sel_value(NSIndexPath ip)
		{
			return "";
		}
		private void update_sel_cells()
		{
			// Only visible cells that are SelectCells are refreshed; each gets its value from
			// sel_value.
			foreach (UITableViewCell c in tv.VisibleCells) {
				SelectCell cell = c as SelectCell;
				if (cell == null) continue;
				NSIndexPath	ip = tv.IndexPathForCell(cell);
				cell.update_value(sel_value(ip));
			}
		}


		class TableSource : UITableViewDataSource {
			ActivityOptionsVC outer;
			public TableSource (ActivityOptionsVC outer) 
			{
				this.outer = outer;
			}
			//
			public override nint NumberOfSections(UITableView tableView)
			{
				return outer.structure.Count;
			}
			//
			public override nint RowsInSection(UITableView tableView, nint section)
			{
				return outer.structure[(int)section];
			}
			public override string TitleForHeader (UITableView tableView, nint section)
			{
				return outer.headers[(int)section];
			}
			public override UITableViewCell GetCell (UITableView tv, NSIndexPath indexPath)
			{
				UITableViewCell cell = outer.GetCell(tv, indexPath);
				// Any null from the outer GetCell is replaced by a placeholder cell, so the table
				// never receives null.
				return cell == null ? BoolCell.GetCell(tv).update("Empty", "", false, null, null) : cell;
			}
		}

		class TableDelegate : UITableViewDelegate {
			public TableDelegate() 
			{}
			public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
			{
				UITableViewCell cell = tableView.CellAt(indexPath);
				// What a selection does is handled by SettingsLib.RowSelectApply for the selected
				// cell.
				if (SettingsLib.RowSelectApply(cell)) {
				}
			}
			public override void WillDisplayHeaderView (UITableView tableView, UIView headerView, nint section)
			{
				SettingsLib.GrayHeader(headerView);
			}
		}


		//	
		//
		//	FUNC
		//
		void underlay_layer(bool val)
		{
			// Toggling the underlay or overlay triggers a relayer. chart_layer only sets its flag.
			SceneController.showUnderlay = val;
			SceneController.trigger_relayer();
		}
		void chart_layer(bool val)
		{
			SceneController.showChart = val;
		}
		void overlay_layer(bool val)
		{
			SceneController.showOverlay = val;
			SceneController.trigger_relayer();
		}

		//
		void underlay_options()
		{
			// Push carries the preferred size over to the pushed screen.
			Push(new SettingsUnderlayVC());
		}
		void chart_options()
		{
			Push(new SettingsChartVC());
		}
		void overlay_options()
		{
			Push(new SettingsOverlayVC());
		}

	}
}
