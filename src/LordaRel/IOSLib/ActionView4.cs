/*
 * Shows a floating, draggable popup whose table lists chart actions and runs the one the user
 * picks. The constructor builds the shadowed container view nv, puts a table in it and attaches
 * the tap and pan gestures. PositionSubView then places nv beside the last stored touch, keeping
 * it inside its superview. Choosing a row calls do_it, which records the action number, starts the
 * fade-out and applies the action straight away. When the fade-out's transaction completes,
 * animate_out_done removes nv and clears ExtraUI.actionView4.
 */
using System;
using System.Collections.Generic;

using MonoTouch.Dialog;


using OpenTK;

using CoreGraphics;
using Foundation;
using UIKit;


using Log = OBLADOR.Log;

namespace LordaRel.IOSLib {
	public class ActionView4 : MView {
		UIPanGestureRecognizer move_gesture;
		static UILabel a_btn;
		static bool hacked;

		public ActionView4() : base(false) {
			nv = new UIView();
			// Only the size, 200 by 300, sets the frame. Because the bounds origin is (200,200), a
			// subview framed with these same bounds appears at nv's top-left corner.
			nv.Bounds = new CGRect(200,200, 200,300);
			nv.Layer.ShadowRadius = 10;
			nv.Layer.ShadowColor = UIColor.Black.CGColor;
			nv.Layer.ShadowOpacity = 0.5f;

			// do it via code exclusively.
			nv.AutoresizingMask =
				UIViewAutoresizing.FlexibleLeftMargin |
				UIViewAutoresizing.FlexibleBottomMargin;
						   
			// The table takes nv.Bounds as its frame, origin included, so it fills nv exactly.
			var tt = new UIKit.UITableView(nv.Bounds);
			tt.Layer.CornerRadius = 4;
			tt.DataSource = new TableSource(this);
			tt.Delegate = new TableDelegate();

			nv.AddSubview(tt);

			SetupMove();
		}

		/// <summary>
		/// Halves the stored touch location and puts nv 120 points plus half its width to the
		/// right. It flips to the left if that overflows, then clamps to a 20-point margin on every
		/// side. Example: a touch at (400,300) becomes (200,150), so x = 200+100+120 = 420. On a
		/// 600-wide superview 420+100 = 520 ≤ 580, so it stays. The y of 150 gives a top of 0,
		/// below 20, so y becomes 170.
		/// </summary>
		public void PositionSubView() {
			var location = TouchSelect.stored_location;
			var new_location = new Vector2(location.X / 2, location.Y / 2);

			var x = new_location.X + (nv.Bounds.Width / 2 + 120);
			var first = new CGPoint(x, new_location.Y);
			// Needs nv to already be in a superview.
			if(first.X + nv.Bounds.Width / 2 > nv.Superview.Bounds.Width - 20) {
				first.X -= 2 * (nv.Bounds.Width / 2 + 120);
			}
			if(first.X - nv.Bounds.Width / 2 < 20) {
				first.X = nv.Bounds.Width / 2 + 20;
			}

			if(first.Y + nv.Bounds.Height/2 > nv.Superview.Bounds.Height - 20) {
				first.Y = nv.Superview.Bounds.Height - nv.Bounds.Height / 2 - 20;
			}
			if(first.Y - nv.Bounds.Height / 2 < 20) {
				first.Y = nv.Bounds.Height / 2 + 20;
			}

			// hideous hack
			nv.Center = first;
		}

		void fill_backing_store() {
		}

		void SetupMove() {
			tap_gesture = new UITapGestureRecognizer(() => {
				Log.imsg("IGNORE_TAP 3");
			});
			// The tap is only logged. Leaving touches uncancelled lets the same tap still reach
			// the table cells.
			tap_gesture.CancelsTouchesInView = false;
			nv.AddGestureRecognizer(tap_gesture);

			move_gesture = new UIPanGestureRecognizer((g) => {
				if(! hacked) {
					hacked = true;
				}
					// Only Changed events move the view. Began and Ended are ignored.
					if(g.State != UIGestureRecognizerState.Changed) {
						return;
					}

					var l = a_btn;
					var c = g.View.Center;
					var d = g.TranslationInView(g.View);
					g.View.Center = new CGPoint(c.X + d.X, c.Y + d.Y);
					// Resetting the translation makes each callback's delta incremental, not
					// cumulative from the start of the drag.
					g.SetTranslation(CGPoint.Empty, g.View);
			});
			if(nv != null) {
				nv.AddGestureRecognizer(move_gesture);
			} else {
				gv.AddGestureRecognizer(move_gesture);
			}
		}

		class TableSource : UITableViewDataSource {
			ActionView4 outer;
			public TableSource(ActionView4 outer) {
				this.outer = outer;
			}
			public override nint NumberOfSections(UITableView tableView) {
				return (nint)1;
			}
			public override nint RowsInSection(UITableView tableView, nint section) {
				// The row count comes from av4sets.av4_n. It must not exceed the six titles in
				// GetCell, or lst[row] throws.
				return (nint)((int)av4sets.av4_n);
			}
			public override UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath) {
				return outer.GetCell(tv, indexPath);
			}
		}

		class TableDelegate : UITableViewDelegate {
			public TableDelegate() {
			}
			public override nfloat GetHeightForRow(UITableView tableView, NSIndexPath indexPath) {
				return (nfloat)44f;
			}
			public override void RowSelected(UITableView tableView, NSIndexPath indexPath) {
				var c = tableView.CellAt(indexPath);
				if(SettingsLib.RowSelectApply(c)) {
					return;
				}
			}
		}

		/// <summary>
		/// Builds or reuses an ActionCell titled from a fixed list by row. Its action passes row+1,
		/// so row 0 gives action 1, and that number is matched against the actions enum in
		/// apply_action.
		/// </summary>
		public UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath) {
			var row = indexPath.Row;
			var title = "";

			var s = TouchSelect.stored_loc;
			var ll = SceneController.geometric3D_to_ll(s);

			var lst = new List<string>() {
				"Download All NZ",
				"Preprocess All NZ",
				"Preprocess this chart",
				"Reset this chart",

				"pinning etc??",
				"chart stats",
			};

			var cell = ActionCell.GetCell(tv).
				update(lst[row], "", "", () => {
					do_it(indexPath.Row + 1);
				});
			return cell;
		}

		/// <summary>
		/// The fade-out starts before the action runs. The action runs synchronously and does not
		/// wait for the animation to finish.
		/// </summary>
		void do_it(int n) {
			completion_action = n;
			animate_out();
			apply_action();
		}

		public void apply_action() {
			// A number that matches no case does nothing.
			switch(completion_action) {
			case (int)actions.download_all:
				ChartDownloader.download_all(null);
				break;
			case (int)actions.preprocess_all:
				ChartDownloader.preprocess_all(null);
				break;
			case (int)actions.preprocess_one:
				ChartDownloader.preprocess_one();
				break;
			case (int)actions.reset_one:
				Charting.reset_one();
				break;
			case (int)actions.acceptTrack:
				ExtraUI.accept_track();
				break;
			}
		}
		int completion_action;
		static UITapGestureRecognizer tap_gesture;

		public void animate_in() {
			// Starts at 10% scale and invisible, then grows to full size and opacity over 0.1
			// seconds.
			nv.Transform = CGAffineTransform.MakeScale(0.1f, 0.1f);
			nv.Alpha = 0.0f;
			UIView.Animate(0.1, () => {
				nv.Transform = CGAffineTransform.MakeScale(1.0f, 1.0f);
				nv.Alpha = 1.0f;
			}, () => {
			});
		}

		public void animate_out() {
			Log.imsg("outside animation block: {0}", nv.Layer.ActionForKey("position"));

			// The completion block is registered inside the transaction before any animation is
			// added, so it fires only after both the fade and the scale animation end.
			animating_out = true;

			// The block is invoked as soon as all animations are completed.
			CoreAnimation.CATransaction.Begin();
			Log.imsg("OPACITY begin={0}", nv.Layer.Opacity);
			CoreAnimation.CATransaction.CompletionBlock = () => {
				Log.imsg("OPACITY end={0}", nv.Layer.Opacity);
				animate_out_done();
			};

			var animateOpacity = new CoreAnimation.CABasicAnimation();
			animateOpacity.KeyPath = "opacity";
			animateOpacity.TimingFunction =
				CoreAnimation.CAMediaTimingFunction.FromName(
					CoreAnimation.CAMediaTimingFunction.EaseInEaseOut);
			animateOpacity.Duration = 0.4;
			animateOpacity.From = NSNumber.FromDouble(1);
			var temp_remove = animateOpacity.RemovedOnCompletion;
			animateOpacity.RemovedOnCompletion = false;
			// The layer's model opacity is set to the end value before the animation is added. The
			// animation runs from 1 to 0 and the layer then stays hidden. RemovedOnCompletion
			// false keeps the animation attached after it ends.
			nv.Layer.Opacity = 0.0f;
			nv.Layer.AddAnimation(animateOpacity, "fade slowly");

			var animateTransform = new CoreAnimation.CABasicAnimation();
			animateTransform.KeyPath = "transform";
			animateTransform.TimingFunction =
				CoreAnimation.CAMediaTimingFunction.FromName(
					CoreAnimation.CAMediaTimingFunction.EaseInEaseOut);
			animateTransform.Duration = 0.4;
			var t1 = CoreAnimation.CATransform3D.MakeFromAffine(CGAffineTransform.MakeScale(
				1, 1));
			var t2 = CoreAnimation.CATransform3D.MakeFromAffine(CGAffineTransform.MakeScale(
				1.1f, 1.1f));
			animateTransform.From = NSValue.FromCATransform3D(t1);
			animateTransform.RemovedOnCompletion = false;
			// In the same way, the model transform becomes the final 1.1 scale, and the animation
			// runs from scale 1 up to it.
			nv.Layer.Transform = t2;
			nv.Layer.AddAnimation(animateTransform, "size slowly");

			// Animating actions are grouped and executed simultaneously.

			CoreAnimation.CATransaction.Commit();
		}

		/// <summary>
		/// Called from the transaction completion. The null check keeps a second call from touching
		/// a missing view.
		/// </summary>
		public void animate_out_done() {
			if(nv == null) {
				return;
			}
			nv.RemoveFromSuperview();
			ExtraUI.actionView4 = null;
		}

	}
} // LordaRel
