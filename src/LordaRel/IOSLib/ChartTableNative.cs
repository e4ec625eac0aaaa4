/*
 * Builds the native chart-switching overlays on the scene view controller's root view: a floating
 * picklist of candidate charts and a rounded green banner near the top for selection and switch
 * feedback. The picklist is created once by picklist_show. dirty_update_soon dims and refreshes it
 * after scene changes, and update_visible hides it whenever charts are off or pick mode is on. The
 * banner is built lazily by outline_feedback_show, faded out by outline_feedback_hide, and reused
 * by the scaleup methods. PicklistView builds its table, fed by the nested TableSource and
 * TableDelegate, only on iPad, and fades itself after seven seconds without activity.
 */
using System;
using System.Collections.Generic;
using OpenTK;

using CoreGraphics;
using System.Web;

using Foundation;
using UIKit;
using FenneRo;


namespace LordaRel.IOSLib {
    public class ChartTableNative {
        ChartTableController controller;
        UIView vc_view; // The SceneVC.view
        public PicklistView picklist_view;
        /// <summary>
        /// Holds the pending refresh, so a burst of dirty calls collapses into one refresh 0.1 s
        /// after the last one.
        /// </summary>
        public NSTimer dirty_timer;
        public UIView selection_view;
        public UILabel selection_label;

        /// <summary>
        /// Reads SceneVC.instance when constructed, so the scene view controller must already
        /// exist.
        /// </summary>
        public ChartTableNative(ChartTableController controller) {
            this.controller = controller;
            vc_view = SceneVC.instance.View;
        }
        /* ================ PICKLIST ================= */
        public void picklist_show() {
            // Repeated calls leave the existing picklist in place instead of stacking a second
            // one.
            if (picklist_view != null) {
                // Already open
                return;
            }
            PicklistView lv = new PicklistView();
            SceneVC.instance.View.AddSubview(lv);
            // Runs after AddSubview because PositionSubView places the panel against its
            // superview's bounds.
            lv.PositionSubView();
            picklist_view = lv;
        }
        /// <summary>
        /// Calls at 0 s and 0.05 s cancel the first timer, so the picklist stays half-transparent
        /// until a single refresh at about 0.15 s.
        /// </summary>
        public void dirty_update_soon() {
            // The scene has changed, so we are a bit out of date
            if (picklist_view == null) {
                return;
            }
            // Put it into temporary fade mode
            picklist_view.set_alpha(0.5f);
            // Applied at once so the hide rules take effect even while the refresh is pending.
            update_visible();
            // Invalidate any existing timer
            if (dirty_timer != null) dirty_timer.Invalidate();
            // Run a timer
            dirty_timer = NSTimer.CreateScheduledTimer(0.1, delegate {
                // The timer has already fired, so dropping it keeps the next call from
                // invalidating a spent timer.
                dirty_timer = null;
                picklist_view.update_switcher();
                picklist_view.set_alpha(1f);
                update_visible();
            });
        }
        /// <summary>
        /// Hidden when charts are switched off or when ChartTableSelectX is in pick mode; with no
        /// picklist open there is nothing to change.
        /// </summary>
        public void update_visible() {
            // Check whether it should be hidden
            bool hidden = false;
            if (!SceneController.showChart) {
                hidden = true;
            }
            if (ChartTableSelectX.pick_mode) {
                hidden = true;
            }
            if (picklist_view != null) {
                picklist_view.set_hidden(hidden);
            }
        }
        /* ================= Feedback ====================== */
        public void outline_feedback_show(float alpha) {
            bool firstshow = false;
            // An alpha of zero is treated as a request to hide, which removes the banner rather
            // than leaving an invisible view.
            if (alpha == 0) {
                outline_feedback_hide();
                return;
            }
            // Builds the banner once: 400 wide, centered, 33 from the top and 44 tall; on a
            // 1024-wide parent x is (1024-400)/2 = 312, and the flexible side margins keep it
            // centered when the parent resizes.
            if (selection_view == null) {
                UIView parent = vc_view;
                int w = 400;
                UIView cont = new UIView(new CGRect(
                        (parent.Bounds.Width-w)/2, 33, w, 44
                ));
                cont.AutoresizingMask =
                    UIViewAutoresizing.FlexibleLeftMargin |
                    UIViewAutoresizing.FlexibleRightMargin;
                cont.Layer.CornerRadius = 10;
                cont.BackgroundColor = UIColor.FromRGBA(
                    0.0f, 0.6f, 0.0f, 0.8f
                );
                UILabel lab = new UILabel(new CGRect(
                        25, 7, 350, 20
                ));
                lab.AutoresizingMask =
                    UIViewAutoresizing.FlexibleLeftMargin |
                    UIViewAutoresizing.FlexibleRightMargin;
                lab.TextColor = UIColor.White;
                cont.AddSubview(lab);
                parent.AddSubview(cont);
                selection_view = cont;
                selection_label = lab;
                selection_view.Alpha = 0;
                UIView.Animate(
                    0.2,
                    () => {
                        selection_view.Alpha = 1;
                    }, () => {
                    }
                );
                firstshow = true;
            }
            // Every call sets the opacity, so callers can pulse or dim the banner by calling
            // again.
            selection_view.Alpha = alpha;
            if (firstshow) {
                // The prompt is written only on first show, so later calls keep any chart name
                // already set by outline_feedback_update.
                selection_label.Text = "Tap anywhere to select outlined chart";
            }
        }
        public void outline_feedback_hide() {
            if (selection_view == null) {
                return;
            }
            // A nearly transparent banner is removed at once without animating.
            if (selection_view.Alpha < 0.2) {
                // Already effectively gone
                selection_view.RemoveFromSuperview();
                selection_view = null;
                return;
            }
            // The closures run after the animation starts; the captured view lets them see whether
            // the banner was already removed from its superview.
            var old_view = selection_view;
            UIView.Animate(
                0.2,
                () => {
                    if (old_view == null || old_view.Superview == null) {
                        // This calls asynchronously so it may have already
                        // gone by the time it runs
                        return;
                    }
                    selection_view.Alpha = 0;
                    // Brings the calipers back to full opacity as the banner fades.
                    CalipersNative.set_alpha(1);
                }, () => {
                    if (old_view == null || old_view.Superview == null) {
                        // This calls asynchronously so it may have already
                        // gone by the time it runs
                        return;
                    }
                    // Completion
                    selection_view.RemoveFromSuperview();
                    selection_view = null;
                }
            );
        }

        public void outline_feedback_update(outline_specs best_match) {
            if (selection_label == null || best_match == null) {
                // This calls asynchronously so it may have already
                // been hidden
                return;
            }
            // Only the chart's name part is shown, in upper case.
            string cname = clib.name_only(best_match.name).ToUpper(); 
            // A match named 50_1, or charts being switched off, makes the banner transparent but
            // leaves it in place.
            if (cname == "50_1" || !SceneController.showChart) {
                selection_view.Alpha = 0;
            } else {
                selection_label.Text = "Tap anywhere to select chart: " +
                    cname;
            }
        }
        /// <summary>
        /// Scale-up feedback shares the outline banner, so the two kinds of feedback cannot show at
        /// the same time.
        /// </summary>
        public void scaleup_feedback_show(float alpha) {
            outline_feedback_show(alpha);
        }
        /// <summary>
        /// For name "abc" and when 5 the label reads "Switching to ABC, cancel within 5 s"; when 0
        /// the switch is happening and the banner turns transparent.
        /// </summary>
        public void scaleup_feedback_update(string name, int when) {
            if (selection_view == null || selection_label == null) {
                // This calls asynchronously so it may have already
                // been hidden
                return;
            }
            selection_view.Alpha = 1;
            selection_label.Text = "Switching to " +
                name.ToUpper() + "" +
                ", cancel within " + 
                when.ToString() + " s";

            if (when == 0) {
                // We are happening now
                selection_view.Alpha = 0;
            }
        }
        public void scaleup_feedback_hide() {
            outline_feedback_hide();
        }
    }
    /// <summary>
    /// Floating list of candidate charts with the primary chart highlighted; selecting a row asks
    /// Background to switch charts.
    /// </summary>
    public class PicklistView: MView 
    {
        /// <summary>
        /// Rebuilt by update_switcher; row indexes in the table refer to positions in this list.
        /// </summary>
        List<Chart> candidates;
        UITableView table;
        MButton upBtn, downBtn;
        /// <summary>
        /// Index of the primary chart in candidates, or -1 when there is no primary or it is not in
        /// the list.
        /// </summary>
        int primary_chart;
        NSTimer delay_hide_timer;

        public PicklistView() : base(false)
        {
            // First the panel itself
            if (OBLADOR.XEnv.idiomIsPad) {
                nv = new UIView();
                nv.Bounds = new CGRect(0, 0, 120, 150);
                nv.AutoresizingMask = 
                    UIViewAutoresizing.FlexibleLeftMargin | 
                    UIViewAutoresizing.FlexibleHeight;
                // The rounded, translucent grey background sits behind a clear table so it shows
                // through the rows.
                var bgview = new UIView(nv.Bounds);
                bgview.AutoresizingMask = UIViewAutoresizing.FlexibleWidth|
                    UIViewAutoresizing.FlexibleHeight;
                bgview.ClipsToBounds = true;
                bgview.Layer.BackgroundColor = UIColor.FromRGBA(0.85f, 0.85f, 0.85f, 0.9f).CGColor;
                bgview.Layer.CornerRadius = 3;
                nv.AddSubview(bgview);
                var lv = new UITableView(nv.Bounds);
                lv.BackgroundColor = UIColor.Clear;
                lv.DataSource = new TableSource(this);
                lv.Delegate = new TableDelegate(this);
                nv.AddSubview(lv);
                table = lv;
            } else {
                SceneOld view = SceneController.instance.view;
                MenuControllerGeo1 control = SceneController.instance.menuController;
                Vector2 size = control.ScreenNewSize();
                int sz = control.sz;
                int inset = control.inset;
            }
            // Runs last because on iPad it reloads the table assigned above.
            update_switcher();
        }
        public void PositionSubView()
        {
            // Places the panel 10 in from the right and 50 from the top; a 1024-wide superview and
            // a 120-wide panel give x = 894.
            if (OBLADOR.XEnv.idiomIsPad) {
                var argh = nv.Superview.Bounds;
                var ownbounds = nv.Bounds;
                nv.Frame = new CGRect(
                    argh.Width - ownbounds.Width - 10,
                    50,
                    ownbounds.Width,
                    ownbounds.Height
                );
            } else {
                
            }
        }
        public void update_switcher() {
            // Finds the primary chart by matching chart_name and stops at the first match.
            candidates = Charting.picklist_charts();
            Chart primary_c = Charting.primary_chart();
            primary_chart = -1;
            int k=0;
            foreach (var c in candidates) {
                if (primary_c != null &&
                    c.chart_name == primary_c.chart_name) {
                    primary_chart = k;
                    break;
                }
                k++;
            }
            if (OBLADOR.XEnv.idiomIsPad) {
                table.ReloadData();
            } else {
                
            }
            // Any refresh makes the list fully visible again and restarts its fade-out countdown.
            delay_hide();
        }
        public UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath) {
            var c = candidates[indexPath.Row];

            float g = 1/c.chart_scale;
            string nam = clib.name_only(c.chart_name);

            // Detail text shows the chart scale as a ratio beginning "1:".
            string sc = "1:" + clib.format_num(c.chartRawScale());

            // The row index is captured for the tap action, which looks up candidates again when
            // it runs.
            var cell = ActionCell.GetCell(tv).update(nam, sc, "", () => {
                do_it(indexPath.Row);
            });
            cell.SelectedBackgroundView = new UIView();
            cell.SelectedBackgroundView.BackgroundColor = UIColor.FromRGBA(197,235,244,255);
            return cell;
        }
        void do_it(int n) {
            var c = candidates[n];
            string cnam = c.chart_name.ToLower();           
                     
            // Asks Background for a chart switch by the key "chart_" plus the lower-case chart
            // name.
            Background.refolio_trigger("chart_"+cnam);            
            // Refreshes two seconds later so the highlight can follow the new primary chart.
            NSTimer.CreateScheduledTimer(2.0, t => {
                // Refresh selected state
                update_switcher();
            });             
        }
        /// <summary>
        /// Called by update_switcher and by scrolling, so the list fades out over 0.5 s only after
        /// seven seconds without either.
        /// </summary>
        void delay_hide() {
            // Cancel any timer
            if (delay_hide_timer != null) delay_hide_timer.Invalidate();
            // Reset opacity
            set_alpha(1.0f);
            // Start timer
            delay_hide_timer = NSTimer.CreateScheduledTimer(7.0, t => {
                // Fade out
                UIView.Animate(0.5, () => {
                    set_alpha(0);
                }, () => {});
            });
        }
        /// <summary>
        /// On iPad this fades the whole panel; otherwise it fades the up and down buttons, when
        /// they exist.
        /// </summary>
        public void set_alpha(float alpha) {
            if (OBLADOR.XEnv.idiomIsPad) {
                nv.Alpha = alpha;
            } else {
                if (upBtn != null) {
                    // Alpha version
                    upBtn.main_mesh.Alpha = alpha;
                    downBtn.main_mesh.Alpha = alpha;
                }
            }
        }
        public void set_hidden(bool hidden) {
            if (OBLADOR.XEnv.idiomIsPad) {
                nv.Hidden = (bool)hidden;
            } else {
                if (upBtn != null) {
                    upBtn.main_mesh.hidden = hidden;
                    downBtn.main_mesh.hidden = hidden;
                }
            }
        }
        /* ----------Tables ------------- */
        class TableSource: UITableViewDataSource {
            PicklistView outer;
            public TableSource(PicklistView outer) {
                this.outer = outer;
             }

            /// <summary>
            /// Every candidate goes in a single section.
            /// </summary>
            public override nint NumberOfSections (UITableView tableView) {
                return 1;
            }
            public override nint RowsInSection (UITableView tableView, nint section)
            {
                return outer.candidates.Count;
            }
            public override UITableViewCell GetCell (UITableView tv, NSIndexPath indexPath)
            {
                return outer.GetCell(tv, indexPath);
            }
        }
        class TableDelegate: UITableViewDelegate {
            PicklistView outer;
            public TableDelegate(PicklistView outer) {
                this.outer = outer;
            }

            public override nfloat GetHeightForRow (UITableView tableView, NSIndexPath indexPath)
            {
                // All rows have the same fixed height of 44.
                return 44f;
            }

            public override void RowSelected (UITableView tableView, NSIndexPath indexPath)
            {
                UITableViewCell cell = tableView.CellAt(indexPath);
                // The tapped cell is passed to SettingsLib.RowSelectApply; the row's own action
                // was attached in GetCell.
                if (SettingsLib.RowSelectApply(cell)) {
                    return;
                }
            }
            public override void WillDisplay(UITableView tableView, 
                UITableViewCell cell, NSIndexPath indexPath) {
                // Cells are reused, so non-primary rows must be set back to clear, or an old
                // highlight would show on the wrong chart.
                if (indexPath.Row == outer.primary_chart) {
                    cell.BackgroundColor = UIColor.FromRGBA(1.0f, 1.0f, 1.0f, 0.4f);
                } else {
                    cell.BackgroundColor = UIColor.Clear;
                }
            }
            public override void Scrolled(UIScrollView scrollView) {
                // Scrolling counts as activity and keeps the list from fading.
                outer.delay_hide();
            }

        }

    } // End of PicklistView
}
