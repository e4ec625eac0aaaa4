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

	public class ActionView2 : MView {

		UIKit.UIPanGestureRecognizer move_gesture;
		UITableView tv1;
		UITableView tv2;

		UIView cv;
		UIView v2;

		static UILabel a_btn;
		static bool hacked;

		int completion_action;

		public ActionView2(): base(false) {

			nv = new UIView();
			nv.Bounds = new CoreGraphics.CGRect(0, 0, 200, 300);
			nv.Layer.ShadowRadius = 10;
			nv.Layer.ShadowColor = UIColor.Black.CGColor;
			nv.Layer.ShadowOpacity = 0.5f;
			nv.AutoresizingMask = UIViewAutoresizing.FlexibleMargins;


			UIView inner = new UIView(nv.Bounds);
			inner.AutoresizingMask = UIViewAutoresizing.FlexibleMargins;
			inner.ClipsToBounds = true;

			inner.Layer.BackgroundColor = UIColor.White.CGColor;
			inner.Layer.CornerRadius = 3;
			nv.AddSubview(inner);
			cv = inner;

			UITableView tv = new UITableView(nv.Bounds);

			tv.Layer.CornerRadius = 4;

			tv.DataSource = new TableSource(this);
			tv.Delegate = new TableDelegate();

			tv1 = tv;
			inner.AddSubview(tv);

			SetupMove();
		}

		public void PositionSubView () {

      // show to the right of the touch select point, have 40px left
			var ll_frame = TouchSelect.stored_location;


			// Halves the stored touch point, which assumes it is in pixels at twice the point
			// scale. The popup centre sits half its width plus 120 to the right.
			CGPoint c = new CGPoint( ll_frame.X/2 + (float)nv.Bounds.Width/2 + 120, ll_frame.Y /2);


			// Make sure we do fit in the screen, switch to the left if not

			if (((float)c.X + (float)nv.Bounds.Width/2) > ((float)nv.Superview.Bounds.Width-20)) {
				// Mirrors the popup to the left of the touch by the same offset; the two checks
				// that follow then clamp it to a 20pt margin.
				c.X -= 2* ((float)nv.Bounds.Width/2 + 120);
			}
			if    ( ((float)c.X - (float)nv.Bounds.Width/2) < 20) {
				c.X = (float)nv.Bounds.Width/2 + 20;
			}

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
				Log.imsg("IGNORE_TAP 2");
			});
			tap_gesture.CancelsTouchesInView = false;
			nv.AddGestureRecognizer(tap_gesture);



      // Moves the view by each incremental translation, then resets the translation to zero so the
      // offsets do not build up.
      move_gesture = new UIPanGestureRecognizer((UIPanGestureRecognizer g) => {

				if ( ! hacked ) {
					hacked = true;
				}

				if (g.State != UIGestureRecognizerState.Changed) {
					return;
				}
				var l = a_btn;

				CGPoint a = g.View.Center;
				CGPoint b = g.TranslationInView(g.View);

				g.View.Center = new CGPoint(a.X + b.X , a.Y + b.Y);
				g.SetTranslation(CGPoint.Empty, g.View);

			});
			
			// nv is always set in the constructor, so the gv branch never runs here.
			if (nv != null) {
				nv.AddGestureRecognizer(move_gesture);
			}else{
				// Never reached for this view, because nv is always set in the constructor.
				gv.AddGestureRecognizer(move_gesture);
			}
			
		}

		// End v1.15 do the popup menu here

		public UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath) {

			// Rows 0 to 2 are info rows for latitude, longitude and vessel range and bearing. Rows
			// 3 to 7 map to actions 1 to 5, and RowsInSection must stay 5+3 to match.
			int row = indexPath.Row;
			string c1label = "";

			// set the location for the active mark to be subject to calculation (NEW above mark)
			LLPointD llpd = MarksController.sel_mark.location;

			if (row == 0) {

				c1label = NavCalc.format_lat(llpd);

				return InstrumentCell.GetCell(tv).update(c1label, "",
					"", null);
			}

			if (row == 1) {

				c1label = NavCalc.format_lon(llpd);

				return InstrumentCell.GetCell(tv).update(c1label, "",
					"", null);
			}

			if (row == 2) {

        // vessel to mark
				BEARING_DIST bd = NavCalc.calc_bd(TrackingModule.tm_vessel_location(), llpd);
				LLBearing llb = new LLBearing(bd.bearing, llpd);

				c1label = NavCalc.FormatRangeBearing(bd.dist, llb);
				return InstrumentCell.GetCell(tv).update(c1label, "",
					"", null);
			}

      int rrow = -1;  // menu item starting at 1

			if (row >= 3) {

        List<string>str_array = new List<string> {
					"Navigate To", "Symbol", "Color", "Edit Details", "Delete Mark"
				};

				// rrow is a local of this call, so every cell's closure keeps its own action
				// number. For example, row 5 gives 3, which is Color.
				rrow = row - 3 +1;    // menu item starting at 1

				ActionCell ac = ActionCell.GetCell(tv).update(str_array[rrow-1], "",
					"", () => {
						do_it(rrow);
					});

				if (rrow == 2 || rrow == 3) {

					// Symbol and color have a submenu, drill down
					ac.Accessory = UITableViewCellAccessory.DisclosureIndicator;
				}else{
					ac.Accessory = UITableViewCellAccessory.None;
				}
				return ac;
			}
			return new UITableViewCell();
		}

		void do_it (int n) {

      // if we are transitioning to a sub menu, dont dismiss the action view
      if (n == 2 || n == 3) {
        another_table();
        return;
      }

      // The exit animation only starts here, so the action runs while the popup is still fading.
      completion_action = n;
			animate_out();
			apply_action();
		}


		public void apply_action () {

			switch (completion_action) {

				case 1:
					// go to location
					Navigation.NavigateTo( MarksController.sel_mark.location );
					break;

				case 2:
					// symbol menu with drill down - should always handle visibility
					another_table();
					break;

				case 3:
					// color menu with drill down - should always handle visibility
					another_table();
					break;

				case 4:
					ExtraUI.instance.edit_label(MarksController.sel_mark);
					break;

				case 5:
					// delete this mark or track
					Navigation.remove_label(MarksController.sel_mark);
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

    public void another_table () {

			// The submenu view is created once and reused on later drill-downs.
			if (v2 == null) {
				v2 = new UIView(nv.Bounds);
				v2.Layer.BackgroundColor = UIColor.White.CGColor;
				v2.AutoresizingMask = UIViewAutoresizing.FlexibleMargins;
				cv.AddSubview(v2);

				// a tap returns to the main menu
				v2.AddGestureRecognizer(new UITapGestureRecognizer(() => {
					restore_orig();
				}));

			}

			var onscreen = tv1.Frame;

			Log.imsg("PUSH VC");
			v2.Alpha = 0f;
			// The submenu starts half a width to the right and fades in as the main table slides
			// left.
			v2.Transform = CGAffineTransform.MakeTranslation(onscreen.Width/2, 0);

			UIView.Animate(.300, () => {
        tv1.Alpha = 0f;
				tv1.Transform = CGAffineTransform.MakeTranslation(-onscreen.Width/2,0);
				v2.Alpha = 1f;
				v2.Transform = CGAffineTransform.MakeTranslation(0,0);
			}, () => {
			});

		}

    public void restore_orig () {
			var onscreen = tv1.Frame;

			UIView.Animate(.300, () => {
        tv1.Alpha = 1f;
        tv1.Transform = CGAffineTransform.MakeTranslation(0,0);
				v2.Alpha = 0f;
				v2.Transform = CGAffineTransform.MakeTranslation(onscreen.Width/2,0);
			}, () => {
			});
		}



		class TableSource : UITableViewDataSource {
			ActionView2 outer;

			public TableSource(ActionView2 outer) {
				this.outer = outer;
			}
			public override nint NumberOfSections(UITableView tableView) {
				return 1;
			}

			public override nint RowsInSection(UITableView tableView, nint section) {
				return 5+3;
			}

			public override UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath) {
				return outer.GetCell(tv, indexPath);
			}
		}

		class TableDelegate : UITableViewDelegate {

			public TableDelegate () { }
			public override nfloat GetHeightForRow (UITableView tableView, NSIndexPath indexPath) {
				// Info rows are 32 high and action rows 44, and this must match the row split in
				// GetCell.
				return indexPath.Row < 3 ? 32:44;
			}

			// do this globally
			public override void RowSelected (UITableView tableView, NSIndexPath indexPath)
			{
				UITableViewCell cell = tableView.CellAt(indexPath);

				if (SettingsLib.RowSelectApply(cell)) {
					return;
				}
			}
		}
	}
}
