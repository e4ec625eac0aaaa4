/*
 * Shows a small floating popup beside a selected map location. The popup is a shadowed container
 * holding a table: the first three rows show latitude, longitude and range/bearing from the
 * vessel, and the remaining six rows are action buttons. The constructor builds the container and
 * table, then attaches tap and pan gestures so the popup can be dragged. PositionSubView places it
 * next to the stored touch point once it has a superview, and animate_in pops it in. Choosing a
 * button stores its action number, starts the fade-out and runs apply_action, which dispatches
 * using TouchSelect.stored_loc.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;
using CoreAnimation;
using Foundation;
using OpenTK;
using UIKit;

using System;
using System.Drawing;
using System.Collections.Generic;
using OpenTK;
using CoreGraphics;

using OBLADOR;
using LordaRel;

using LordaRel.XP;
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using UIKit;
using LordaRel;
using System.Drawing;
using MonoTouch.Dialog;
using CoreAnimation;

using LordaRel.XP;

using CoreAnimation;


namespace LordaRel.IOSLib
    {
    public class ActionView : MView
        {

        //*******************************************
        UIPanGestureRecognizer move_gesture;
        static UILabel a_btn;
        static bool hacked = false;
        static UITapGestureRecognizer tap_gesture;

        //*******************************************
        public ActionView() : base(false)
            {
            // Container for the table. Its Bounds also becomes the table's frame, so the 200x300
            // table fills it exactly.
            nv = new UIView();
            nv.Bounds = new CGRect(200, 200, 200, 300);
            nv.Layer.ShadowRadius = 10;
            nv.Layer.ShadowColor = UIColor.Black.CGColor;
            nv.Layer.ShadowOpacity = 0.5f;
            nv.AutoresizingMask = UIViewAutoresizing.FlexibleTopMargin | UIViewAutoresizing.FlexibleBottomMargin;

            var tv = new UITableView(nv.Bounds);
            tv.Layer.CornerRadius = 4;
            // The data source holds this view, so cells are built by GetCell below; heights and
            // row selection go through TableDelegate.
            tv.DataSource = new TableSource(this);
            tv.Delegate = new TableDelegate();
            nv.AddSubview(tv);

            // Runs after nv has been created, so SetupMove attaches the pan gesture to nv rather
            // than to gv.
            SetupMove();
            }

        //*******************************************
        public void PositionSubView()
            {
            // The stored touch location is halved to get the popup's coordinates. nv must already
            // be in a superview, because the bounds checks below read nv.Superview.
            var l_in_gl_view = TouchSelect.stored_location;
            var l_in_nv = new PointF(l_in_gl_view.X / 2, l_in_gl_view.Y / 2);
            // The center starts 120 past the popup's half-width, so the popup's left edge sits 120
            // to the right of the touch. Example: a touch at (800,400) halves to (400,200), and a
            // 200-wide popup is centered at (620,200).
            CGPoint pos = new CGPoint(l_in_nv.X + nv.Bounds.Width / 2 + 120, l_in_nv.Y);
            if (pos.X + nv.Bounds.Width / 2 > nv.Superview.Bounds.Width - 20)
                {
                // Mirrors the popup to the left of the touch with the same gap. With a 700-wide
                // superview, 620+100 exceeds 680, so X becomes 620-440 = 180.
                pos.X -= 2 * (nv.Bounds.Width / 2 + 120);
                }
            // The remaining checks clamp the popup 20 points inside every superview edge. The left
            // clamp runs after the flip, so it also applies to a flipped popup.
            if (pos.X - nv.Bounds.Width / 2 < 20) pos.X = nv.Bounds.Width / 2 + 20;
            if (pos.Y + nv.Bounds.Height / 2 > nv.Superview.Bounds.Height - 20) pos.Y = nv.Superview.Bounds.Height - nv.Bounds.Height / 2 - 20;
            if (pos.Y - nv.Bounds.Height / 2 < 20) pos.Y = nv.Bounds.Height / 2 + 20;
            nv.Center = pos;
            }

        private void fill_backing_store()
            {
            }

        //**********************************************************
        private void SetupMove()
            {
            // The tap recognizer only logs. Because CancelsTouchesInView is off, taps still reach
            // the table cells underneath.
            tap_gesture = new UITapGestureRecognizer(() =>
                {
                Log.imsg("IGNORE_TAP 3");
                return;
                });
            tap_gesture.CancelsTouchesInView = false;
            nv.AddGestureRecognizer(tap_gesture);

            move_gesture = new UIPanGestureRecognizer(g =>
                {
                if (!hacked) hacked = true;

                // Only Changed events move the view; other states carry no movement to apply.
                if (g.State != UIGestureRecognizerState.Changed) return;

                var v = g.View.Center;
                // The translation is read and then reset to zero, so each callback adds only the
                // movement since the previous event. Without the reset, the accumulated
                // translation would be added again on every event and the popup would run ahead of
                // the finger.
                var touchPos = g.TranslationInView(g.View);
                g.View.Center = new CGPoint(v.X + touchPos.X, v.Y + touchPos.Y);
                g.SetTranslation(CGPoint.Empty, g.View);
                });

            if (nv != null)
                nv.AddGestureRecognizer(move_gesture);
            else
                gv.AddGestureRecognizer(move_gesture);

            }

        //**********************************************************
        public UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath)
            {
            // Rows 0-2 are read-only info rows and rows 3-8 are actions. The geographic point is
            // recomputed from TouchSelect.stored_loc on every call, so the rows follow the current
            // selection.
            int row = indexPath.Row;
            string text = "";

            OpenTK.Vector3d loc = TouchSelect.stored_loc;
            LLPointD ll = SceneController.geometric3D_to_ll(loc);

            UITableViewCell cell;

            if (row == 0)
                {
                text = NavCalc.format_lat(ll);
                cell = InstrumentCell.GetCell(tv).update( text, "","", null);
                }
            else if (row == 1)
                {
                text = NavCalc.format_lon(ll);
                cell = InstrumentCell.GetCell(tv).update( text, "","", null);
                }
            else if (row == 2)
                {
                // Range and bearing run from the vessel's tracked position to the selected point;
                // the bearing is paired with the point itself for formatting.
                BEARING_DIST bd = NavCalc.calc_bd(TrackingModule.tm_vessel_location(), ll);
                LLBearing llb = new LLBearing(bd.bearing, ll);
                text = NavCalc.FormatRangeBearing(bd.dist, llb);
                cell = InstrumentCell.GetCell(tv).update( text,"","",null);
                }
            else
                {
                // The order must match the numbering in apply_action. The list index is row-3 and
                // the action number is row-2, so row 3 gives index 0, "Navigate To", action 1, and
                // row 8 gives index 5, action 6.
                List<string> buttons = new List<string>{
                    "Navigate To",
                    "Add Mark",
                    "New Route",
                    "Move Vessel",
                    "Calipers",
                    "OldView Longpress"};
                int i = row - 3;
                // The closure reads indexPath.Row only when the button fires.
                cell = ActionCell.GetCell(tv).update(buttons[i], "",
                    "", () => do_it(indexPath.Row - 3+1) );
                }

            return cell;
            }

        /// <summary>
        /// Last chosen action number, 1 to 6, read by apply_action; any other value there only
        /// resets select mode.
        /// </summary>
        int completion_action;
        /// <summary>
        /// The fade-out starts first, but apply_action runs right away rather than in the
        /// animation's completion, so the action takes effect while the popup is still fading.
        /// </summary>
        private void do_it(int n)
            {
            completion_action = n;
            animate_out();
            apply_action();
            }

        public void apply_action()
            {
            int i = completion_action;

            // Actions 1, 5 and 6 do not call select_mode_reset. Action 1 hides the point picker
            // instead, while 5 and 6 hand the stored location to the calipers or popup selection.
            if (i == 1)
                {//"Navigate To"
                Navigation.NavigateTo(TouchMove.instance.loc_as_ll(TouchSelect.stored_loc));
                ExtraUI.instance.hide_pointpicker();
                }
            else if (i == 2)
                {//"Add Mark"
                Navigation.add_label(TouchMove.instance.loc_as_ll(TouchSelect.stored_loc));
                TouchSelect.instance.select_mode_reset();
                }
            else if (i == 3)
                {//"New Route"
                TrackingModule.instance.refresh_display();
                TouchSelect.instance.select_mode_reset();
                }
            else if (i == 4)
                {//"Move Vessel"
                Navigation.self_update_fake(TouchMove.instance.loc_as_ll(TouchSelect.stored_loc));
                TouchSelect.instance.select_mode_reset();
                }
            else if (i == 5)
                {//"Calipers"
                TouchSelect.instance.select_calipers(TouchSelect.stored_loc);
                }
            else if (i == 6)
                {//"OldView Longpress"
                TouchSelect.instance.select_popup(TouchSelect.stored_loc);
                }
            else
                {
                TouchSelect.instance.select_mode_reset();
                }
            }

        //********************************************
        private class TableSource : UITableViewDataSource
            {
            ActionView outer;
            public TableSource(ActionView outer) { this.outer = outer; }

            public override nint NumberOfSections(UITableView tableView)
                {
                return 1;
                }
            public override nint RowsInSection(UITableView tableView, nint section)
                {
                // Three info rows plus six actions. This must equal the button list length plus
                // three, because GetCell indexes the list with row-3.
                return 3 + 6;
                }
            public override UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath)
                {
                return outer.GetCell(tv, indexPath);
                }

            }

        //********************************************
        private class TableDelegate : UITableViewDelegate
            {
            public TableDelegate(){}
            public override nfloat GetHeightForRow(UITableView tableView, NSIndexPath indexPath)
                {
                // Info rows are 32 high and action rows are 44.
                return indexPath.Row < 3? 32 : 44;
                }

            public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
                {
                UITableViewCell cell = tableView.CellAt(indexPath);
                // The selected row's cell is handed to SettingsLib.RowSelectApply; its result is
                // not used here.
                if (SettingsLib.RowSelectApply(cell))
                   {
                   }
                }
            }


        //********************************************************
        public void animate_in()
            {
            // The popup starts at a tenth of full size and fully transparent, then grows to full
            // size and opacity over 0.1 s.
            nv.Transform = CGAffineTransform.MakeScale(0.1f,0.1f);
            nv.Alpha = 0;
            UIView.Animate(0.1, ()=> {

                nv.Transform = CGAffineTransform.MakeScale(1f,1f);
                nv.Alpha = 1;
                }, ()=> {
                });
            }


        public void animate_out()
            {
            Log.imsg("outside animation block: {0}", nv.Layer.ActionForKey("position"));
            // Both animations share one transaction, so the completion block fires once, after
            // both have finished, and only then detaches nv through animate_out_done.
            animating_out = true;
            CATransaction.Begin();
            Log.imsg("OPACITY begin={0}", nv.Layer.Opacity);
            CATransaction.CompletionBlock = () => {
                Log.imsg("OPACITY end={0}", nv.Layer.Opacity);
                animate_out_done();
                };
            {//OPACITY
            CABasicAnimation anim = new CABasicAnimation();
            anim.KeyPath = "opacity";
            anim.TimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);
            anim.Duration = 0.4;
			// Only From is set, so the fade runs from 1 to the layer's own value. That value is
			// set to 0 before the animation is added, so the layer stays invisible once the
			// animation ends instead of snapping back.
			anim.From = Foundation.NSNumber.FromDouble(1f);
            var r = anim.RemovedOnCompletion;
            anim.RemovedOnCompletion = false;
            nv.Layer.Opacity = 0;
            nv.Layer.AddAnimation(anim, "fade slowly");
            }

            {//TRANSORM
            CABasicAnimation anim = new CABasicAnimation();
            anim.KeyPath = "transform";
            anim.TimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);
            anim.Duration = 0.4;
            var T1 = CATransform3D.MakeFromAffine(CGAffineTransform.MakeScale(1f, 1f));
            // The layer grows from scale 1 to 1.1 while it fades, with the same 0.4 s
            // ease-in-ease-out timing.
            var T2 = CATransform3D.MakeFromAffine(CGAffineTransform.MakeScale(1.1f, 1.1f));
            anim.From = NSValue.FromCATransform3D(T1);
            anim.RemovedOnCompletion = false;
            nv.Layer.Transform = T2;
            nv.Layer.AddAnimation(anim, "size slowly");
            }

            CATransaction.Commit();
            }

        public void animate_out_done()
            {
            // Guards against a missing container; otherwise nv is detached from its superview,
            // which ends the popup.
            if (nv == null) return;
            nv.RemoveFromSuperview();
            }

        }

    }
