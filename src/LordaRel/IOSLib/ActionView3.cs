/*
 * Shows a draggable popup menu for the calipers' two points. Its first three table rows show the
 * first point's latitude and longitude and the range and bearing to the second point; the rest are
 * actions. The table source and delegate send cell building back to GetCell, and each action
 * cell's callback runs do_it, which records the choice, starts the fade-out and applies the choice
 * at once without waiting for the animation. PositionSubView needs nv to be in a superview
 * already, and applying any action ends by resetting TouchSelect's selection mode.
 */
using System;
using System.Collections.Generic;
using System.Threading;  // required for OSX

using OBLADOR;

using UIKit;
using CoreGraphics;
using Newtonsoft.Json;
using Foundation;
using CoreAnimation;

namespace LordaRel.IOSLib
{
	// do this as singleton for now, could have multiple drilldown instances in a data driven menu

	public class ActionView3 : MView {

		UIKit.UIPanGestureRecognizer move_gesture;

		static UILabel a_btn;
		static bool hacked;

		int completion_action;

		/// <summary>
		/// Builds the 200x300 shadowed container and a table of the same bounds; nv must exist
		/// before SetupMove because both gestures attach to it.
		/// </summary>
		public ActionView3() : base(false) {

			nv = new AView();
			nv.Bounds = new CoreGraphics.CGRect(0, 0, 200, 300);
			nv.Layer.ShadowRadius = 10;
			nv.Layer.ShadowColor = UIColor.Black.CGColor;
			nv.Layer.ShadowOpacity = 0.5f;
			nv.AutoresizingMask = UIViewAutoresizing.FlexibleMargins;


			UITableView tv = new UITableView(nv.Bounds);
			tv.Layer.CornerRadius = 4;

			tv.DataSource = new TableSource(this);
			tv.Delegate = new TableDelegate();
			nv.AddSubview(tv);

			SetupMove();
		}

		public void PositionSubView () {

      // show to the right of the touch select point, have 40px left
			var ll_frame = TouchSelect.stored_location;


			// Places the centre 120 plus half the width to the right of the halved touch point.
			// Example with width 200, superview width 1024 and halved X of 800: X becomes 1020,
			// and its right edge 1120 passes 1004, so it flips left by 440 to 580; a centre below
			// 120 is then clamped to 120.
			CGPoint c = new CGPoint( ll_frame.X/2 + (float)nv.Bounds.Width/2 + 120, ll_frame.Y /2);


			// Make sure we do fit in the screen, switch to the left if not

			if (((float)c.X + (float)nv.Bounds.Width/2) > ((float)nv.Superview.Bounds.Width-20)) {
				c.X -= 2* ((float)nv.Bounds.Width/2 + 120);
			}
			if    ( ((float)c.X - (float)nv.Bounds.Width/2) < 20) {
				c.X = (float)nv.Bounds.Width/2 + 20;
			}

			// Vertical clamping keeps the 300-high view 20 from both edges, so the centre ends
			// between 170 and the superview height minus 170; the top clamp wins when the
			// superview is too short.
			if    ( ((float)c.Y + (float)nv.Bounds.Height/2) > ((float)nv.Superview.Bounds.Height-20) ) {
				c.Y = (float)nv.Superview.Bounds.Height - (float)nv.Bounds.Height/2 - 20;
			}
			if    ( ((float)c.Y - (float)nv.Bounds.Height/2) < 20 ) {
				c.Y = (float)nv.Bounds.Height/2 + 20;
			}

			nv.Center = c;

		}

		void fill_backing_store () {
		}


		// Begin v1.15 do the popup menu here


		static UITapGestureRecognizer tap_gesture;
		void SetupMove() {

			// purpose is to consume events the hit the AView
			tap_gesture = new UITapGestureRecognizer(() => {
				Log.imsg("IGNORE_TAP 1");
			});
			// Letting touches through means the tap recognizer absorbs taps on the popup while the
			// table cells still receive them.
			tap_gesture.CancelsTouchesInView = false;
			nv.AddGestureRecognizer(tap_gesture);

      move_gesture = new UIPanGestureRecognizer((UIPanGestureRecognizer g) => {

				if ( ! hacked ) {
					hacked = true;
				}

				// Only Changed events move the view; began and ended states are ignored.
				if (g.State != UIGestureRecognizerState.Changed) {
					return;
				}
				var l = a_btn;

				CGPoint a = g.View.Center;
				CGPoint b = g.TranslationInView(g.View);

				g.View.Center = new CGPoint(a.X + b.X , a.Y + b.Y);
				// Zeroing the translation makes each Changed callback's translation incremental;
				// without it the view would jump by the running total every time.
				g.SetTranslation(CGPoint.Empty, g.View);

			});
			
			if (nv != null) {
				nv.AddGestureRecognizer(move_gesture);
			}else{
				gv.AddGestureRecognizer(move_gesture);
			}
			
		}

		// End v1.15 do the popup menu here

		public UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath) {

			int row = indexPath.Row;
			string c1label = "";

			LLPointD llpd1 = SceneController.calipers.view.p1_location;
			LLPointD llpd2 = SceneController.calipers.view.p2_location;

			if (row == 0) {

				c1label = NavCalc.format_lat(llpd1);

				return InstrumentCell.GetCell(tv).update(c1label, "",
					"", null);
			}

			if (row == 1) {

				c1label = NavCalc.format_lon(llpd1);

				return InstrumentCell.GetCell(tv).update(c1label, "",
					"", null);
			}

			if (row == 2) {

				BEARING_DIST bd = NavCalc.calc_bd(llpd1, llpd2);
				LLBearing llb = new LLBearing(bd.bearing, llpd1);

				c1label = NavCalc.FormatRangeBearing(bd.dist, llb);
				return InstrumentCell.GetCell(tv).update(c1label, "",
					"", null);
			}



			if (row >= 3) {

				var str_array = new List<string>

				{
					"Bearing line", "Distance arc", "???"
				};

				return ActionCell.GetCell(tv).update(str_array[row-3], "",
					"", () => {
						// Row 3 maps to action 1 and row 5 to action 3.
						do_it(indexPath.Row - 3 +1);    // menu item starting at 1
					});


			}
			return new UITableViewCell();
		}

		void do_it (int n) {
			completion_action = n;
			animate_out();
			// apply_action runs immediately, while the fade-out is still animating.
			apply_action();
		}


		public void apply_action () {

			switch (completion_action) {

				case 1:
					CalipersView v = SceneController.calipers.view;
					// Action 1 adds a navigation line between the two caliper points; actions 2
					// and 3 do nothing but still reset the selection mode below.
					Navigation.navline_add(v.p1_location, v.p2_location);
					break;

				case 2:
					break;

				case 3:
					break;

				default:
					// failsafe
					break;
			}

			TouchSelect.instance.select_mode_reset();
		}

		public void animate_in () {
			nv.Transform = CGAffineTransform.MakeScale(0.1f, 0.1f);
			nv.Alpha = 0f;
      UIView.Animate(.100, () => {
				nv.Transform = CGAffineTransform.MakeScale(1f, 1f);
				nv.Alpha = 1f;
			}, () => {
			});
		}

		public void animate_out () {
			// The 200 ms fade grows the view to 1.1x while it vanishes; the completion handler
			// then detaches nv from its superview.
			animating_out = true;
			UIView.Animate(.200, () => {
				nv.Transform = CGAffineTransform.MakeScale(1.1f, 1.1f);
				nv.Alpha = 0f;
			}, () => {
				animate_out_done();
			});
		}

		public void animate_out_done () {

			if (nv == null) {
				// its fine, race condition
				return;
			}

			nv.RemoveFromSuperview();
		}


		class TableSource : UITableViewDataSource {
			ActionView3 outer;

			public TableSource(ActionView3 outer) {
				this.outer = outer;
			}
			public override nint NumberOfSections(UITableView tableView) {
				return 1;
			}

			public override nint RowsInSection(UITableView tableView, nint section) {
				// Three info rows plus three action rows; this must match the list in GetCell,
				// where index row-3 would go out of range for any extra row.
				return 6;
			}

			public override UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath) {
				return outer.GetCell(tv, indexPath);
			}
		}

		class TableDelegate : UITableViewDelegate {

			public TableDelegate () { }
			public override nfloat GetHeightForRow (UITableView tableView, NSIndexPath indexPath) {
				// Info rows are 32 high and action rows 44.
				return indexPath.Row < 3 ? 32:44;
			}

			// do this globally
			public override void RowSelected (UITableView tableView, NSIndexPath indexPath)
			{
				UITableViewCell cell = tableView.CellAt(indexPath);

				// Row selection is passed to SettingsLib.RowSelectApply with the tapped cell;
				// nothing else is done whichever way it returns.
				if (SettingsLib.RowSelectApply(cell)) {
					return;
				}
			}
		}
	}
}
