/*
 * Shows a small floating 200x300 popup with a six-row table of choices, placed beside the last
 * stored touch point, which the user can drag around. The constructor builds a shadowed outer view
 * nv holding a rounded, clipping content view cv that hosts the table tv1. TableSource sends each
 * row back to GetCell, which binds a label and a tap handler that calls do_it. Choosing any row
 * except the first stores its zero-based row index in completion_action, starts the fade-out, and
 * hands that index to SceneController.toggle_gps_step2. The fade-out removes nv from its superview
 * when it finishes.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using UIKit;
using MonoTouch.Dialog;
using FenneRo;
using OBLADOR;

namespace LordaRel.IOSLib
{
	public class ActionView5: MView
	{
		private UIPanGestureRecognizer move_gesture;
		private UITableView            tv1;
		private UITableView            tv2;		
		private UIView                 cv;
		private UIView                 v2;
		/// <summary>
		/// Zero-based index of the chosen row (1..5). apply_action reads it; it stays 0 until a row
		/// is picked.
		/// </summary>
		private int completion_action;
		private static        UILabel a_btn;
		private static        bool    hacked;
		/// <summary>
		/// Static, so each new ActionView5 replaces the recognizer the previous instance stored
		/// here.
		/// </summary>
		static UITapGestureRecognizer tap_gesture;
		
		
		public ActionView5() : base(false) {
			nv                  = new UIView ();
			nv.Bounds           = new CGRect(0,0,200,300);
			nv.Layer.ShadowRadius  = 10;
			nv.Layer.ShadowColor   = UIColor.Black.CGColor;
			nv.Layer.ShadowOpacity = 0.5f;
			// Flexible left and bottom margins keep the panel fixed to the top and right edges
			// when the superview resizes.
			nv.AutoresizingMask = UIViewAutoresizing.FlexibleLeftMargin | UIViewAutoresizing.FlexibleBottomMargin;
			UIView cv = new UIView(nv.Bounds);
			cv.AutoresizingMask = UIViewAutoresizing.FlexibleLeftMargin | UIViewAutoresizing.FlexibleBottomMargin;
			// Clipping keeps the table inside cv's 3pt rounded corners, while the shadow stays
			// visible on nv, which does not clip.
			cv.ClipsToBounds    = true;
			cv.Layer.BackgroundColor = UIColor.White.CGColor;
			cv.Layer.CornerRadius    = 3;
			nv.AddSubview(cv);
			this.cv= cv; 
			UITableView tv = new UITableView (nv.Bounds);
			tv.Layer.CornerRadius = 4;
			tv.DataSource       = new TableSource (this);
			tv.Delegate         = new TableDelegate ();
			tv1 = tv;
			cv.AddSubview(tv);                       
			
			// Gesture recognizers
			SetupMove();
		}	
		/// <summary>
		/// Needs nv already added to a superview. Example with width 200: a touch at (400,600)
		/// gives (420,300). A touch at X=1200 gives 820, whose right edge 920 passes a 748 limit,
		/// so the panel flips left to 380. The left clamp runs last and wins.
		/// </summary>
		public void PositionSubView() {
			OpenTK.Vector2 v = TouchSelect.stored_location;
			CGPoint pt = new CGPoint(v.X/2 + nv.Bounds.Width/2 + 120, v.Y/2);
			if(pt.X + nv.Bounds.Width/2 > nv.Superview.Bounds.Width - 20) {
				pt.X = pt.X - 2 * (nv.Bounds.Width/2 + 120);
			}
			if(pt.X - nv.Bounds.Width/2 < 60) {
				pt.X = nv.Bounds.Width/2 + 60;
			}
			if(pt.Y + nv.Bounds.Height/2 > nv.Superview.Bounds.Height - 20) {
				pt.Y = nv.Superview.Bounds.Height - nv.Bounds.Height/2 - 20;
			}
			if(pt.Y - nv.Bounds.Height/2 < 20) {
				pt.Y = nv.Bounds.Height/2 + 20;
			}
			nv.Center = pt;
		}
		private void fill_backing_store() {
		}
		
		// SetupMove
		private void SetupMove() {
			// Tap
			tap_gesture = new UITapGestureRecognizer(
			() => {
				Log.imsg("IGNORE_TAP 2");
			});
			tap_gesture.CancelsTouchesInView = false; // false allows link to work
			// works in either nv or cv
			// if added to cv, the navlabel sits underneath and is shaded by cv.
			nv.AddGestureRecognizer(tap_gesture);

			// Move by pan gesture
			move_gesture = new UIPanGestureRecognizer(delegate(UIPanGestureRecognizer g) {
				if(!hacked) {
					hacked = true;
				}
				// Only Changed events move the view; Began and Ended pass through untouched.
				if(g.State != UIGestureRecognizerState.Changed)
					return;
				UILabel label = a_btn;
				CGPoint p = g.View.Center;
				CGPoint t = g.TranslationInView(g.View);
				g.View.Center = new CGPoint(p.X + t.X, p.Y + t.Y);
				// Resetting the translation makes the next callback report only the new delta.
				// Without the reset, each callback would re-add the whole drag so far and the view
				// would race ahead.
				g.SetTranslation(CGPoint.Empty, g.View);
			});
			// Attach pan to an ios4 or ios5 view.
			if(nv != null) {
				nv.AddGestureRecognizer(move_gesture);
			} else {
				gv.AddGestureRecognizer(move_gesture);
			}
		}
		public UITableViewCell GetCell (UITableView tv, NSIndexPath indexPath)
		{
			// The row is zero-based, so row 0 becomes 1. The six labels match RowsInSection's
			// count of 6, and row 0 ("TRACKING:") acts as a header that do_it ignores.
			int row_number = (int)indexPath.Row + 1;
			string label   = "";
			List<string> just_labels = new List<string>() {"TRACKING:", "s/v MIDA", "Car Trips", "Hiking", "Clean Test", "New category"};
			ActionCell cell  = ActionCell.GetCell (tv)
					.update(just_labels[row_number-1], "", "", delegate { do_it(row_number); });
			cell.Accessory = UITableViewCellAccessory.None;
			return cell;		
		}
		
		
		private void do_it(int n) {
            if(n == 1)
                return;
			completion_action = n - 1;
			// apply_action runs as soon as the 0.2s animation starts, not after it completes.
			animate_out();
			apply_action();
		}
		public void apply_action() {
            int action_n = completion_action;
			SceneController.instance.toggle_gps_step2(action_n);
			TouchSelect.instance.select_mode_reset();
		}
		

		/******************************************************/
		/***              helpers                           ***/
		/******************************************************/
		public void animate_in() {
			// initial segue hides it
			nv.Transform = CGAffineTransform.MakeScale(0.1f, 0.1f);
			nv.Alpha         = 0.0f;
			UIView.Animate(0.1,
			               () => { 
							nv.Transform     = CGAffineTransform.MakeScale(1.0f, 1.0f);
							nv.Alpha         = 1.0f;
			               },
			               () => { }
			               );			
		}
		public void animate_out() {
			animating_out = true;
			UIView.Animate(0.2, 
			               () => { 
							// Grows to 110% while fading out, so the panel appears to pop away.
							nv.Transform     = CGAffineTransform.MakeScale(1.1f, 1.1f);
							nv.Alpha         = 0.0f;
			               },
			               () => { animate_out_done(); }
			               );			
		}
		public void animate_out_done() {
			if(nv == null) return;
			nv.RemoveFromSuperview();			
		}
		/// <summary>
		/// Animates tv1 back to no offset and full opacity, while v2 fades out and slides right by
		/// half of tv1's width.
		/// </summary>
		public void restore_orig() {
			CGRect ev = tv1.Frame;
			UIView.Animate(0.3, 
					() => {
						tv1.Alpha = 1;
						tv1.Transform = CGAffineTransform.MakeTranslation(0,0);
						v2.Alpha      = 0;
						v2.Transform  = CGAffineTransform.MakeTranslation(ev.Width/2,0);
					},
					// on complete
					()=>{ });
		}
		private class TableSource : UITableViewDataSource {
			private ActionView5 outer;
			public TableSource (ActionView5 outer) {
				this.outer = outer;
			}
			public override nint NumberOfSections (UITableView tableView) {
				return 1;
			}
			public override nint RowsInSection  (UITableView tableView, nint section) {
				return 6;
			}
			public override UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath) {
				return outer.GetCell(tv, indexPath);	
			}		

		}
		private class TableDelegate : UITableViewDelegate 
		{
			public TableDelegate() {
			}
		
		
			/// <summary>
			/// The header row is 32 and the others are 64, so the content is 32+5*64=352. That is
			/// taller than the 300pt bounds, so the table scrolls.
			/// </summary>
			public override nfloat GetHeightForRow (UITableView tableView, NSIndexPath indexPath) {
				if(indexPath.Row < 1)
					return 32;
				else
					return 64;
			}
			/// <summary>
			/// Passes the tapped cell to SettingsLib.RowSelectApply.
			/// </summary>
			public override void RowSelected(UITableView tableView, NSIndexPath indexPath) {
				UITableViewCell cell = tableView.CellAt(indexPath);
				if(SettingsLib.RowSelectApply(cell))
					return;
			}			
		}		
	}
}
