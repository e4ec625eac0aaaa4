/*
 * Drives a side panel that lists activities in a table and holds mode buttons; each button changes
 * shared scene flags and then hides the panel through ExtraUI. UserStatus is a separate static
 * queue guarded by a lock: Report appends formatted, timestamped messages and ReportOne removes
 * them oldest first. ViewDidLoad replaces the hidden designer scroll view with a table whose data
 * source calls back into GetCell. GetCell maps the final row to an add/sort cell and every earlier
 * row to an activity. The static instance and showing fields expose the panel to other code;
 * showing becomes true in ViewDidLoad and false in ViewDidDisappear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Foundation;
using UIKit;
using CoreGraphics;

using OBLADOR;

namespace LordaRel.IOSLib
{
	public class UserStatus {
		public class StatusEntry {
			public long timestamp;
			public string text;
		}
		/// <summary>
		/// Static, so all UserStatus instances share one queue, and every change to it holds a lock
		/// on the list itself.
		/// </summary>
		private static List<StatusEntry> entries = new List<StatusEntry>();

		public static void Report(string format, params object[] args) {
			StatusEntry entry = new StatusEntry();
			entry.text = string.Format(format, args);
			entry.timestamp = FenneRo.clib.time();
			lock (entries) {
				entries.Add(entry);
			}
		}

		/// <summary>
		/// The unlocked Count check is only a quick exit for the empty case. The count is checked
		/// again under the lock because another thread may take the last entry in between, so a
		/// null result means nothing was left to take.
		/// </summary>
		public StatusEntry ReportOne() {
			if (entries.Count == 0) {
				return null;
			}
			StatusEntry entry = null;
			lock (entries) {
				if (entries.Count > 0) {
					entry = entries[0];
					entries.RemoveAt(0);
				}
			}
			return entry; 
		}
	}

	public partial class ActivitiesVC : UIViewController
	{
		private ExtraUI extraUI;

		/// <summary>
		/// Set in the constructor, so it refers to the most recently constructed panel.
		/// </summary>
		public static ActivitiesVC instance;

		public static bool showing = false;

		/// <summary>
		/// Supplies one section with a row for each activity plus one trailing row, and hands cell
		/// building to the owning controller.
		/// </summary>
		private class TableSource : UITableViewDataSource {
			private ActivitiesVC outer;

			public TableSource(ActivitiesVC outer) {
				this.outer = outer;
			}

			public override nint NumberOfSections (UITableView tableView) {
				return 1;
			}

			public override nint RowsInSection (UITableView tableView, nint section)
			{
				return Activities.activity_count() + 1;
			}
		
			public override UITableViewCell GetCell (UITableView tv, NSIndexPath indexPath)
			{
				return outer.GetCell(tv, indexPath);
			}
		}

		/// <summary>
		/// Gives every row the same fixed height of 80 points.
		/// </summary>
		private class TableDelegate : UITableViewDelegate {
			public TableDelegate() {
			}

			public override nfloat GetHeightForRow (UITableView tableView, NSIndexPath indexPath)
			{
				return 80;
			}
		}

		private UITableView tv;
		private UIToolbar tb;
		private UIView tbc;

		/// <summary>
		/// Records which mode button was pressed last (1 navigate, 2 weather, 3 route, 4 explore, 5
		/// mob, 0 none yet), so navigate and weather rescale only when switching from another mode.
		/// </summary>
		private int last_button = 0;

		public ActivitiesVC(ExtraUI extraUI) : base ("ActivitiesVC", null)
		{
			instance = this;

			this.extraUI = extraUI;
		}

		public override void DidReceiveMemoryWarning ()
		{
			base.DidReceiveMemoryWarning ();
		}
		
		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			// A left swipe anywhere on the panel closes it, the same as the close button.
			var swipeGestureRecognizerleft = new UISwipeGestureRecognizer((UISwipeGestureRecognizer g)=>{
				CloseAction(null);
			});
			swipeGestureRecognizerleft.Direction = UISwipeGestureRecognizerDirection.Left;
			View.AddGestureRecognizer(swipeGestureRecognizerleft);

			showing = true;

			NavButton.Layer.CornerRadius = 5;
			WeatherButton.Layer.CornerRadius = 5;
			exploreButton.Layer.CornerRadius = 5;
			routeButton.Layer.CornerRadius = 5;
			mobButton.Layer.CornerRadius = 5;
			addButton.Layer.CornerRadius = 5;
			editButton.Layer.CornerRadius = 5;

			modeControl.SelectedSegment = 0;

			oldScrollView.Hidden = true;

			// The table takes the frame of the hidden designer scroll view and resizes with the
			// view, so it fills the same area.
			tv = new UITableView(oldScrollView.Frame);
			tv.AutoresizingMask = UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleHeight;
			tv.DataSource = new TableSource(this);
			tv.Delegate = new TableDelegate();
			tv.BackgroundColor = UIColor.Clear;
			tv.SeparatorStyle = UITableViewCellSeparatorStyle.None;
			tv.AlwaysBounceVertical = true;

			View.AddSubview(tv);

			apply_overlay();
		}

		public override void ViewDidDisappear(bool animated)
		{
			base.ViewDidDisappear (animated);
			showing = false;
		}
		
		partial void CloseAction (Foundation.NSObject sender)
		{
			extraUI.LeftPanelHide();
		}

		partial void menuAction (Foundation.NSObject sender)
		{
			extraUI.MenuAction((int)(sender as UIButton).Tag);
		}

		partial void navigateAction (Foundation.NSObject sender)
		{
	    	SceneController.showChart = true;
	    	SceneController.showUnderlay = false;
			// Pressing navigate twice zooms in only once, because on the second press last_button
			// is already 1.
			if (last_button != 1) {
				TouchMove.mode_rescale("zoom_in");
			}
	    	SceneController.gps_disabled = false;
			last_button = 1;
			close();
		}

		partial void weatherAction (Foundation.NSObject sender)
		{
			SceneController.showUnderlay = true;
			if (last_button != 2) {
				TouchMove.mode_rescale("zoom_out");
			}
			SceneController.gps_disabled = true;
			last_button = 2;
			close();
		}

		partial void routeAction (Foundation.NSObject sender)
		{
        	SceneController.gps_disabled = true;
			last_button = 3;
			ExtraUI.instance.show_settings(true);
			close();
		}

		partial void exploreAction (Foundation.NSObject sender)
		{
			SceneController.showUnderlay = true;
        	SceneController.gps_disabled = true;
			last_button = 4;
			close();
		}
		
		partial void mobAction (Foundation.NSObject sender)
		{
        	SceneController.gps_disabled = false;
			// Unlike navigate and weather, mob rescales on every press whatever last_button holds.
			TouchMove.mode_rescale("mob");
			last_button = 5;
			close();
		}

		private void close() {
			extraUI.LeftPanelHide();
		}

		partial void modeAction (Foundation.NSObject sender)
		{
			ExtraUI.lpanel_persist(1);
			extraUI.MenuShow();
		}

		/// <summary>
		/// Rows below activity_count map to activities, and the row equal to the count is the
		/// add/sort row. With 3 activities, rows 0 to 2 show activities and row 3 shows the add and
		/// sort buttons. The row whose index equals activity_cur is marked as current.
		/// </summary>
		public UITableViewCell GetCell (UITableView tv, NSIndexPath indexPath)
		{
			UITableViewCell cell = null;
			int count = Activities.activity_count();
			int ix = indexPath.Row;

			if (ix <= count - 1) {
				bool current = indexPath.Row == Activities.activity_cur();
				Activity activity = Activities.activity_find(ix);

				cell = ActivityCell.GetCell(tv).update(activity.displayName, indexPath.Row, current, do_activity, activity_info);
			} else {
				cell = ActivityTwoCell.GetCell(tv).update(add_activity, sort_activity);			
			}

			return cell;
		}

		void do_activity(int id)
		{
			Activity activity = Activities.activity_find(id);

			SceneVC.instance.start_fade_transition();
			Activities.switch_activity(id);

			// An activity whose display name contains "Weather" also runs the weather hook before
			// the panel hides.
			if (activity.displayName.Contains("Weather")) {
				weather_pressed();
			}

			extraUI.LeftPanelHide();
		}

		void activity_info()
		{
			extraUI.show_options(true);
		}

	    void add_activity()
	    {
			Log.imsg("Add Activity");
			new UIAlertView("Activity add", "(unimplemented)", null, "OK").Show();
	    }
    
	    void sort_activity()
	    {
			Log.imsg("Sort Activity");
			new UIAlertView("Sort activities", "(unimplemented)", null, "OK").Show();
	    }

		/// <summary>
		/// In frosty mode a toolbar layer is inserted at index 0, behind the panel content, and a
		/// half-transparent view in the same grey is layered over it. Otherwise a stretchable
		/// background image is inserted beneath all subviews.
		/// </summary>
		void apply_overlay()
		{
			if (SceneController.frosty) {
				tb = new UIToolbar(View.Bounds);
				View.Layer.InsertSublayer(tb.Layer, 0);

				UIColor panelColor = UIColor.FromRGBA(0.13f, 0.14f, 0.15f, 1.00f);

				tbc = new UIView(View.Bounds);
				tbc.Opaque = false;
				tbc.Alpha = 0.50f;
				tbc.BackgroundColor = panelColor;

				tb.BarTintColor = panelColor;
				tb.Layer.InsertSublayer(tbc.Layer, 1);
			} else {
				UIImageView backgroundImage = new UIImageView(View.Bounds);
				backgroundImage.Image = UIImage.FromFile("bkg-left-panel.png");
				backgroundImage.AutoresizingMask = UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleHeight | UIViewAutoresizing.FlexibleTopMargin | UIViewAutoresizing.FlexibleRightMargin | UIViewAutoresizing.FlexibleLeftMargin | UIViewAutoresizing.FlexibleBottomMargin;
				View.InsertSubview(backgroundImage, 0);
			}
		}

	    void weather_pressed()
	    {
	    }
	}
}
