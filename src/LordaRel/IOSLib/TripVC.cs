/*
 * Shows the trip options popover as a grouped table whose section row counts and headers come from
 * structure and headers. Section 0 is the mode banner. Section 1 lists three projections as tick
 * rows, and section 2 is a switch for the lat/lon grid. Choosing a projection writes
 * SceneController.changed_projection and sets SceneViewGL.flat_round_trigger. The ticked row is
 * read from SceneController.screen_projection, which this class never writes. The nested data
 * source falls back to an "Other Settings" cell whenever GetCell returns null.
 */
using System;
using System.Collections.Generic;


using CoreGraphics;
using Foundation;
using ObjCRuntime;
using UIKit;
using CoreLocation;


using OpenTK;
using OpenTK.Graphics.ES20;

using SharpCompress.Common;


namespace LordaRel.IOSLib
{
	public class TripVC : UIViewController
	{
		public List<TickCell> set1 = new List<TickCell> ();

		/// <summary>
		/// Row counts per section. headers must have the same length, and GetCell's branches must
		/// follow the same order.
		/// </summary>
		public List<int> structure = new List<int>() { 1, 3, 1 };
		public List<string> headers = new List<string>() { null, "Screen Projection", "Advanced / Debug"};

		UITableView tv;

		public TripVC ()
		{
		}

		public override void ViewDidLoad() {
			base.ViewDidLoad();

			var tableView = new UITableView(View.Bounds);
			tableView.AutoresizingMask = UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleHeight;
			tableView.DataSource = new TableSource(this);
			tableView.Delegate = new TableDelegate();
			View.AddSubview(tableView);

			SettingsLib.GoldTitle(NavigationController);
			tv = tableView;
		}

		public override void ViewWillAppear(bool animated) {
			base.ViewWillAppear(animated);
			PreferredContentSize = ExtraUI.popover_size;
			Title = "Trip Options";
		}


		public UITableViewCell GetCell (UITableView tv, NSIndexPath indexPath)
		{
			UITableViewCell cell = null;
			int section = indexPath.Section, row = indexPath.Row;

			// Each test compares and then decrements, so the chain matches sections 0, 1 and 2 in
			// turn.
			if (section-- == 0) {
				cell = SettingsVC.mode_banner(tv);
			}
			else if (section-- == 0) {
				// me starts at 0 and is passed by ref through SettingsLib.next for each candidate
				// row. cur == me marks the ticked row.
				int cur = set1_cur();  int me = 0;
				if (SettingsLib.next(ref row, cur, ref me)) {
					cell = TickCell.GetCell(tv).update("Spherical Projection", "Display as a rotating sphere",
						me, set1, cur == me, (int val) => { set1_changed(val); });
				}
				else if (SettingsLib.next(ref row, cur, ref me)) {
					cell = TickCell.GetCell(tv).update("Mercator Projection", "Display as a flat chart (INCOMPLETE)",
						me, set1, cur == me, (int val) => { set1_changed(val); });
				}
				else if (SettingsLib.next(ref row, cur, ref me)) {
					cell = TickCell.GetCell(tv).update("Equidistant Projection", "Display as a flat chart (TESTING ONLY)",
						me, set1, cur == me, (int val) => { set1_changed(val); });
				}
			}

			else if (section-- == 0) {
				cell = BoolCell.GetCell(tv).update("Lat / Lon Grid", "Show latitude / longitude grid (every 5 degrees)",
					get_grid(), (bool val) => { set_grid(val); }, null);
			}

			return cell;
		}
		/// <summary>
		/// Returns 1–3, the values set1_changed accepts. Any other projection falls back to 1.
		/// </summary>
		int set1_cur() {
			if (SceneController.screen_projection == SCREEN_PROJECTION.SPHERICAL) { return 1; }
			if (SceneController.screen_projection == SCREEN_PROJECTION.MERCATOR) { return 2; }
			if (SceneController.screen_projection == SCREEN_PROJECTION.EQUIDISTANT) { return 3; }
			return 1;
		}
		void set1_changed(int val) {
			// Writes changed_projection, not screen_projection. set1_cur therefore keeps reporting
			// the old value until screen_projection changes.
			if (val == 1) { SceneController.changed_projection = SCREEN_PROJECTION.SPHERICAL; SceneViewGL.flat_round_trigger = true; }
			if (val == 2) { SceneController.changed_projection = SCREEN_PROJECTION.MERCATOR; SceneViewGL.flat_round_trigger = true; }
			if (val == 3) { SceneController.changed_projection = SCREEN_PROJECTION.EQUIDISTANT; SceneViewGL.flat_round_trigger = true; }
		}

		/// <summary>
		/// Returns "Unknown" for any projection other than the three listed.
		/// </summary>
		public static string SelectDescription() {
			if (SceneController.screen_projection == SCREEN_PROJECTION.SPHERICAL) { return "Spherical"; }
			if (SceneController.screen_projection == SCREEN_PROJECTION.MERCATOR) { return "Mercator"; }
			if (SceneController.screen_projection == SCREEN_PROJECTION.EQUIDISTANT) { return "Equidistant"; }

			return "Unknown";
		}

		public bool get_grid() {
			return SceneController.showLatLines;
		}
		public void set_grid(bool val) {
			SceneController.showLatLines = val;
		}

		class TableSource : UITableViewDataSource {
			TripVC outer;
			public TableSource(TripVC outer) { this.outer = outer; }
			public override nint NumberOfSections(UITableView tableView)
			{
				return outer.structure.Count;
			}
			public override nint RowsInSection(UITableView tableView, nint section)
			{
				return outer.structure[(int)section];
			}
			public override string TitleForHeader (UITableView tableView, nint section)
			{
				return outer.headers [(int)section];
			}
			public override UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath)
			{
				var cell = outer.GetCell(tv, indexPath);
				// Any row that GetCell leaves without a cell gets this placeholder.
				if (cell == null) { cell = SelectCell.GetCell(tv).update("Other Settings", "", "", null); }
				return cell;
			}
		}
		class TableDelegate : UITableViewDelegate {
			public TableDelegate() {}
			public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
			{
				UITableViewCell cell = tableView.CellAt(indexPath);
				if (SettingsLib.RowSelectApply(cell)) { return; }
			}
			public override void WillDisplayHeaderView(UITableView tableView, UIView headerView, nint section)
			{
				SettingsLib.GrayHeader(headerView);
			}
		}
	}//TripVC
}
