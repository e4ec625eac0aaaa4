/*
 * Builds and tears down overlay UI on top of one host view controller. This covers a sliding left
 * menu panel, a gesture trainer screen, top banners for chart switching, status and download
 * progress, settings and tileset popovers, and several slide-in action menus. The constructor
 * stores the newest instance in a static field, which some methods and outside callers go through.
 * Menu panels are child view controllers recorded in a list. LeftPanelShowOld and TrainerShow
 * clear that list before adding their own view, and an animating flag makes ShowMenu and
 * MenuAction ignore calls while a slide is running. The chosen panel mode is kept as JSON under
 * the app's data path, and MenuShow reads it back to decide which panel to open.
 */
using System;
using System.Collections.Generic;
using Foundation;
using UIKit;
using CoreGraphics;
using OBLADOR;
using FenneRo;
using MainSpace;
using LordaRel;

using System.IO;
using System.Runtime.Serialization.Formatters;
using Newtonsoft.Json;

namespace LordaRel.IOSLib {
public class ExtraUI {
    /// <summary>
    /// Set by each constructor call, so the most recently created instance receives every call made
    /// through ExtraUI.instance, including MenuShow from ShowMenu and show_prcctext from
    /// chart_error.
    /// </summary>
    public static ExtraUI instance;
    public UIView View;
    public UIViewController VC;
    ListVC listVC;
    /// <summary>
    /// Child controllers added by LeftPanelShow and LeftPanelShowOld; clear_old hides each one and
    /// then empties the list.
    /// </summary>
    List<UIViewController> panels = new List<UIViewController>();
    /// <summary>
    /// Set while a slide or fade runs; ShowMenu and MenuAction return early while it is true.
    /// </summary>
    bool animating;
    /// <summary>
    /// True during show_switching's delay, so hide_switcher leaves the banner up while the
    /// switching text is shown.
    /// </summary>
    bool switching = false;

    public ExtraUI(UIViewController vc) {
        instance = this;
        VC = vc;
        View = vc.View;
        }

    ActivitiesVC left_panel_vc;
    /// <summary>
    /// Flipped on every left_panel_toggle call, so it reflects only that method's own calls, not
    /// panels opened or closed by other paths.
    /// </summary>
    bool local_show_hide;

    /// <summary>
    /// Tracks a drag. The first call creates the activities panel at the host's full height and
    /// records it. Every call then places the panel's left edge from the touch x.
    /// </summary>
    public void LeftPanelShow(CGPoint pt) {

        if(left_panel_vc == null) {
            var vc = new ActivitiesVC(this);
            VC.AddChildViewController(vc);
            VC.View.AddSubview(vc.View);
            left_panel_vc = vc;
            var frame = vc.View.Frame;
            frame.Height = VC.View.Bounds.Height;
            vc.View.Frame = frame;
            vc.View.AutoresizingMask = UIViewAutoresizing.FlexibleHeight;
            vc.View.Alpha = 1;
            panels.Add(vc);
            }
        var fr = left_panel_vc.View.Frame;
        // The panel moves three times as fast as the touch, with a 20 point lead; for a 300 wide
        // panel, pt.X 50 gives 20 + 150 - 300 = -130, and pt.X 100 gives 20, which is clamped to 0
        // below.
        var xx = 20 + pt.X * 3 - fr.Width;
        
        // Keeps x within -width to 0, between fully hidden and fully shown.
        if(xx > 0) xx = 0;
        if(xx < -fr.Width) xx = -fr.Width;
        fr.Location = new CGPoint(xx, fr.Location.Y);
        left_panel_vc.View.Frame = fr;
        }

    /// <summary>
    /// Ends a drag. A velocity of zero or less slides the panel out and detaches it, and a positive
    /// velocity slides it fully open; with no drag panel nothing happens.
    /// </summary>
    public void LeftPanelSnap(float velocity) {
        var vc = left_panel_vc;
        if(vc == null) return;
        var frame = vc.View.Frame;
        if(velocity <= 0) {
            UIView.Animate(0.2,
                () => {
                    frame.Location = new CGPoint(-frame.Width, frame.Location.Y);
                    vc.View.Frame = frame;
                    // UIView.Animate runs this block at once, so animating is true from the start
                    // of the slide until the completion block clears it.
                    animating = true;
                    },
                () => {
                    vc.View.RemoveFromSuperview();
                    vc.RemoveFromParentViewController();
                    animating = false;
                    // Clearing the field makes the next LeftPanelShow build a fresh panel.
                    left_panel_vc = null;
                    });
            }
        else if(velocity > 0) {
            UIView.Animate(0.2,
                () => {
                    frame.Location = new CGPoint(0, frame.Location.Y);
                    vc.View.Frame = frame;
                    animating = true;
                    },
                () => {
                    animating = false;
                    });
            }
        }

    /// <summary>
    /// Replaces any open panels with vc at the host's full height. Without animation vc keeps its
    /// frame's x; with animation it starts one width further left at half opacity and slides right
    /// to that x over 0.2.
    /// </summary>
    public void LeftPanelShowOld(UIViewController vc, bool animate) {

        clear_old(animate);
        VC.AddChildViewController(vc);
        VC.View.AddSubview(vc.View);
        var frame = vc.View.Frame;
        frame.Height = VC.View.Bounds.Height;
        vc.View.AutoresizingMask = UIViewAutoresizing.FlexibleHeight;
        panels.Add(vc);
        if(!animate) {
            vc.View.Frame = frame;
            }
        else {
            frame.Location = new CGPoint(frame.Location.X - frame.Width, frame.Location.Y);
            vc.View.Alpha = 0.5f;
            vc.View.Frame = frame;
            animating = true;
            UIView.Animate(0.2, () => {
                frame.Location = new CGPoint(frame.Location.X + frame.Width, frame.Location.Y);
                vc.View.Alpha = 1f;
                vc.View.Frame = frame;
                animating = false;
                });
            }
        }

    /// <summary>
    /// Detaches vc at once, or fades it out and slides it one width to the left over 0.2 before
    /// detaching it in the completion block.
    /// </summary>
    public void LeftPanelHide(UIViewController vc, bool animate) {
        if(!animate) {
            vc.View.RemoveFromSuperview();
            vc.RemoveFromParentViewController();
            }
        else {
            var frame = vc.View.Frame;
            animating = true;
            UIView.Animate(0.2,
                () => {
                    vc.View.Alpha = 0;
                    frame.Location = new CGPoint(frame.Location.X - frame.Width, frame.Location.Y);
                    vc.View.Frame = frame;
                    },
                () => {
                    vc.View.RemoveFromSuperview();
                    vc.RemoveFromParentViewController();
                    animating = false;
                    }
                );
            SceneVC.show_menu_scale(true, true);
            }
        }

    /// <summary>
    /// Hides each recorded panel, then empties the list and clears both panel fields. With
    /// animation the views stay on screen until their own completion blocks remove them, but the
    /// list is emptied at once.
    /// </summary>
    void clear_old(bool animate) {
        foreach(var vc in panels) LeftPanelHide(vc, animate);
        panels.Clear();
        listVC = null;
        left_panel_vc = null;
        }

    /// <summary>
    /// Animated close used by the toggle and by MenuAction.
    /// </summary>
    public void LeftPanelHide() {
        clear_old(true);
        }

    public void left_panel_toggle() {
        if(!local_show_hide) {
            ShowMenu();
            }
        else {
            LeftPanelHide();
            }
        local_show_hide = !local_show_hide;
        }

    /// <summary>
    /// Closes all panels without animation, then covers the host's bounds with a new GestureVC for
    /// the recognizer.
    /// </summary>
    public void TrainerShow(MGestureRecognizer gr) {
        clear_old(false);
        SceneVC.show_menu_scale(false, false);
        var gvc = new GestureVC(gr);
        VC.AddChildViewController(gvc);
        VC.View.AddSubview(gvc.View);
        gvc.View.Frame = VC.View.Bounds;
        }

    public void TrainerHide() {
        if(GestureVC.showing) {
            GestureVC.UnShow();
            }
        }

    /// <summary>
    /// Does nothing while a slide runs. With listVC set it hides that panel; otherwise it opens the
    /// menu through the static instance.
    /// </summary>
    public void ShowMenu() {
        if(animating) return;
        if(listVC != null) {
            LeftPanelHide(listVC, true);
            listVC = null;
            SceneVC.show_menu_scale(true, true);
            }
        else {
            instance.MenuShow();
            SceneVC.show_menu_scale(false, true);
            }
        }

    /// <summary>
    /// Reads the saved panel mode. Mode 0, which is also the result when no file exists or it
    /// cannot be read, opens the activities panel, and any other mode the features panel.
    /// </summary>
    public void MenuShow() {
        var state = lpanel_recover();
        if(state.mode == 0) {
            MenuAction(1);
            }
        else {
            var vc = new FeaturesVC(this);
            SetupParallax(vc.View);
            LeftPanelShowOld(vc, false);
            }
        }

    /// <summary>
    /// Type codes: 1 opens the activities panel and 99 shows an alert. Types 2 to 4 toggle
    /// TouchSelect modes and 6 opens settings, each followed by closing the panel after an MTimer
    /// delay of 400 so it stays visible briefly. Type 5 swaps in the old settings panel, and any
    /// other type closes the panel at once.
    /// </summary>
    public void MenuAction(int type) {
        if(animating) return;
        if(type == 1) {
            var vc = new ActivitiesVC(this);
            SetupParallax(vc.View);
            LeftPanelShowOld(vc, false);
            }
        else if(type == 99) {
            new UIAlertView("Activity details", "allow editing of activity defaults", null, "OK").Show();
            }
        else {
            bool do_delay = false;
            UIViewController vc = null;
            if(type == 2) {
                TouchSelect.instance.toggle_calipers();
                do_delay = true;
                }
            else if(type == 3) {
                TouchSelect.instance.toggle_marks();
                do_delay = true;
                }
            else if(type == 4) {
                TouchSelect.instance.toggle_route();
                do_delay = true;
                }
            else if(type == 5) {
                vc = new SettingsOldVC(this);
                LeftPanelShowOld(vc, false);
                // LeftPanelShowOld already cleared the earlier panels, so returning here keeps the
                // new one open.
                return;
                }
            else if(type == 6) {
                show_settings(true);
                do_delay = true;
                }
            else {
                vc = new PanelVC(this);
                }
            if(do_delay) {
                MTimer.Delay(400, () => LeftPanelHide());
                }
            else {
                LeftPanelHide();
                }
            }
        }

    /// <summary>
    /// Maps gesture event names to the trainer. showhints always opens a new trainer; pausehints
    /// and nomatch open one only when none is showing, and nomatch then also updates the status and
    /// warns. Countdown, prematch and match act on the existing GestureVC.instance, and other names
    /// are ignored.
    /// </summary>
    public void touch_pregesture(string g, MGestureRecognizer gr) {
        if(g == "gesture_showhints") {
            TrainerShow(gr);
            }
        else if(g == "gesture_pausehints") {
            if(!GestureVC.showing) {
                TrainerShow(gr);
                }
            }
        else if(g == "gesture_nomatch") {
            if(!GestureVC.showing) {
                TrainerShow(gr);
                }
            GestureVC.instance.UpdateStatus();
            GestureVC.instance.warn_nomatch();
            }
        else if(g == "gesture_countdown") {
            GestureVC.instance.countdown();
            }
        else if(g == "gesture_prematch") {
            GestureVC.instance.UpdateStatus();
            }
        else if(g == "gesture_match") {
            GestureVC.instance.UpdateStatus();
            }

        }

    void SetupParallax(UIView vw) {
        }

    /// <summary>
    /// An alpha of 0 routes to hide_switcher. Otherwise the banner is built once and its alpha set,
    /// with the calipers set to alpha 0 while it shows.
    /// </summary>
    public void show_switcher(float alpha) {
        OBLADOR.Log.imsg("***** Alpha ={0}", alpha);
        if(alpha == 0) {
            hide_switcher();
            return;
            }
        if(switch_view == null) {
            var super = VC.View;
            int w = 400, h = 44;
            // Centred horizontally and 33 points from the top; for a host 1024 wide, x = (1024 -
            // 400) / 2 = 312.
            var vw = new UIView(new CGRect((super.Bounds.Width - w)/2, 33, w, h));
            vw.AutoresizingMask = UIViewAutoresizing.FlexibleRightMargin|UIViewAutoresizing.FlexibleLeftMargin;
            vw.Layer.CornerRadius = 10;
            vw.BackgroundColor = UIColor.FromRGBA(0, 0.6f, 0, 0.8f);
            var lb = new UILabel(new CGRect(25, 7, 400, 20));
            lb.AutoresizingMask = UIViewAutoresizing.FlexibleRightMargin|UIViewAutoresizing.FlexibleLeftMargin;
            lb.TextColor = UIColor.White;    
            vw.AddSubview(lb);
            super.AddSubview(vw);

            switch_view = vw;
            switch_label = lb;
            switching = false;
            CalipersNative.set_alpha(0);
            }
        switch_view.Alpha = alpha;
        switch_label.Text = "TODO Show possible charts (allowing tap?)";
        }

    /// <summary>
    /// Does nothing while switching. A banner already below 0.2 alpha is removed at once; otherwise
    /// it fades over 0.2 and is removed on completion, and the calipers return to alpha 1 on both
    /// paths.
    /// </summary>
    public void hide_switcher() {
        if(switch_view == null) return;
        if(switching) return;
        if(switch_view.Alpha < 0.2) {
            switch_view.RemoveFromSuperview();
            switch_view = null;
            CalipersNative.set_alpha(1);
            return;
            }
        var old_view = switch_view;
        UIView.Animate(0.2, () => {
            // Checks that the banner captured before the animation is still attached, so a banner
            // already removed by another call is left alone.
            if(old_view == null || old_view.Superview == null) return;
            switch_view.Alpha = 0;
            CalipersNative.set_alpha(1);
            },
            () => {
            if(old_view == null || old_view.Superview == null) return;
            switch_view.RemoveFromSuperview();
            switch_view = null;
            }
        );
        }

    /// <summary>
    /// Shows the target name, then after an MTimer delay of 700 clears switching and hides the
    /// banner. Without an existing banner it does nothing.
    /// </summary>
    public void show_switching(string name) {
        if(switch_label == null) return;
        switching = true;
        switch_label.Text = String.Format("SWITCHING to {0}...", name);
        MTimer.Delay(700, () => {
            switching = false;
            hide_switcher();
            });
        }

    UIView switch_view;
    UILabel switch_label;

    /// <summary>
    /// Latest popover and its size, written by show_settings, show_options and show_tileset_info.
    /// </summary>
    public static UIPopoverController popover;
    public static CGSize popover_size;

    /// <summary>
    /// The argument is replaced by XEnv.idiomIsPad. On pad, settings open in a 512 by 682 popover
    /// anchored to a 1 by 1 rect at the centre of SceneVC's view. Elsewhere they open as a modal
    /// navigation controller whose close action dismisses it.
    /// </summary>
    public void show_settings(bool ispad) {
        ispad = XEnv.idiomIsPad;
        var gv = SceneVC.instance.View;
        var vc = new SettingsVC();
        var nc = new UINavigationController(vc);
        if(ispad) {
            var pv = new UIPopoverController(nc);
            popover_size = new CGSize(512, 682);
            popover = pv;
            popover.PresentFromRect(new CGRect(gv.Bounds.Width/2, gv.Bounds.Height/2, 1, 1), gv, 0, true);
            }
        else {
            vc.show_close();
            vc.dismiss = (a) => {
                vc.DismissViewController(true, null);
                };
            VC.PresentViewController(nc, true, () => {
                });
            }
        }

    /// <summary>
    /// The argument is replaced by XEnv.idiomIsPad; on pad, options open in a popover anchored at
    /// the centre of SceneVC's glView.
    /// </summary>
    public void show_options(bool ispad) {
        ispad = XEnv.idiomIsPad;
        var vc = new ActivityOptionsVC();
        var nc = new UINavigationController(vc);
        if(ispad) {
            var pv = new UIPopoverController(nc);
            popover_size = new CGSize(512, 682);
            var gv = SceneVC.instance.glView;
            popover = pv;
            popover.PresentFromRect(new CGRect(gv.Frame.Width/2, gv.Frame.Height/2, 1, 1), gv, 0, true);
            }
        }

    /// <summary>
    /// Persisted by Json.NET as an object holding the single public mode field.
    /// </summary>
    public class lpanel_state {
        public int mode;

        public lpanel_state(int state) {
            this.mode = state;
            }
        }

    /// <summary>
    /// Returns mode 0 when the file is missing or any exception occurs while reading or parsing it.
    /// </summary>
    public static lpanel_state lpanel_recover() {
        string text = MainSpace.App.data_path + "/Library/left_panel.json";
        var res = new lpanel_state(0);
        if(!System.IO.File.Exists(text)) return res;
        try {
            var json = System.IO.File.ReadAllText(text);
            res = JsonConvert.DeserializeObject<lpanel_state>(json);
            }
        catch(Exception) {
            }
        return res;
        }

    /// <summary>
    /// Writes the mode through FenneRo.clib.string_to_file; any exception is discarded, so callers
    /// get no signal of a failed write.
    /// </summary>
    public static void lpanel_persist(int type) {
        try {
            var state = new lpanel_state(type);
            var json = JsonConvert.SerializeObject(state);
            string text = MainSpace.App.data_path + "/Library/left_panel.json";
            FenneRo.clib.string_to_file(json, text);
            }
        catch(Exception) {
            }
        }

    /// <summary>
    /// Reuses the existing point picker by unhiding it; otherwise it creates one, positions it,
    /// animates it in and records it. actionView is static, so every instance shares it.
    /// </summary>
    public void show_pointpicker() {
        if(actionView != null) {
            actionView.Hidden = false;
            return;
            }
        var av = new ActionView();
        VC.View.AddSubview(av);
        av.PositionSubView();
        av.animate_in();
        actionView = av;
        }

    public void hide_pointpicker() {
        if(actionView == null) return;
        // A view still animating out is not removed here, but the field is cleared either way so
        // the next show builds a new one.
        if(!actionView.animating_out) actionView.RemoveFromSuperview();
        actionView = null;
        }

    /// <summary>
    /// Checks the same actionView as the point picker; when none exists it calls
    /// TestingController.Create on the host view, and actionView stays null.
    /// </summary>
    public void show_routepicker() {
        if(actionView != null) {
            actionView.Hidden = false;
            return;
            }
        TestingController.Create(View);
        }

    public void hide_routepicker() {
        if(actionView == null) return;
        actionView.RemoveFromSuperview();
        actionView = null;
        }

    /// <summary>
    /// Same reuse-or-create pattern as the point picker, using actionView2.
    /// </summary>
    public void show_mark_menu() {
        if(actionView2 != null) {
            actionView2.Hidden = false;
            return;
            }
        var av = new ActionView2();
        VC.View.AddSubview(av);
        av.PositionSubView();
        av.animate_in();
        actionView2 = av;
        }

    public void hide_markedit() {
        if(actionView2 == null) return;
        actionView2.RemoveFromSuperview();
        actionView2 = null;
        }
    /// <summary>
    /// Same reuse-or-create pattern, using actionView3.
    /// </summary>
    public void show_caliper_menu() {
        if(actionView3 != null) {
            actionView3.Hidden = false;
            return;
            }
        var av = new ActionView3();
        VC.View.AddSubview(av);
        av.PositionSubView();
        av.animate_in();
        actionView3 = av;
        }

    public void hide_caliper_menu() {
        if(actionView3 == null) return;
        actionView3.RemoveFromSuperview();
        actionView3 = null;
        }

    /// <summary>
    /// Static counter appended to edited labels and advanced after each use.
    /// </summary>
    static int xxx = 42;

    /// <summary>
    /// Renames the mark to "Edited " plus the counter: "Edited 42" on the first call, then "Edited
    /// 43".
    /// </summary>
    public void edit_label(MarkInfo mark) {
        Navigation.labels.edit_mark(mark, "Edited " + xxx++);
        }

    /// <summary>
    /// Writes a log line for each POP animation callback, but only when SceneController.log_ani is
    /// set.
    /// </summary>
    public class AniDelegate : POPAnimationDelegate {
        public AniDelegate() {
            }
        public override void  pop_animationDidStart(POPAnimation anim) {
            if(SceneController.log_ani) {
                OBLADOR.Log.imsg("ANI DELEGATE pop_animationDidStart");
                }
            }
        public override void pop_animationDidReachToValue(POPAnimation anim) {
            if(SceneController.log_ani) {
                OBLADOR.Log.imsg("ANI DELEGATE pop_animationDidReachToValue");
                }
            }
        public override void pop_animationDidStop(POPAnimation anim, bool finished) {
            if(SceneController.log_ani) {
                OBLADOR.Log.imsg("ANI DELEGATE pop_animationDidStop");
                }
            }
        public override void pop_animationDidApply(POPAnimation anim) {
            if(SceneController.log_ani) {
                OBLADOR.Log.imsg("ANI DELEGATE pop_animationDidApply");
                }
            }
        }

    public void hd_switched(bool hd) {
        if(!hd) return;
        string cname = Charting.cur_chart_name();
        }

    /// <summary>
    /// Uses the chart table's native object, whose selection_view and selection_label fields are
    /// shared with this banner. An alpha of 0 calls outline_feedback_hide instead of touching the
    /// banner.
    /// </summary>
    public void show_status(float alpha) {
        var hack_selection = SceneController.instance.chartTableController.native;
        if(alpha == 0) {
            hack_selection.outline_feedback_hide();
            return;
            }
        // Rebuilds the banner when none exists or when the shared selection_view no longer points
        // at the one built here.
        if(status_view == null || hack_selection.selection_view != status_view) {
            var super = VC.View;
            int w = 400, h = 44;
            var vw = new UIView(new CGRect((super.Bounds.Width - w)/2, 33, w, h));
            vw.AutoresizingMask = UIViewAutoresizing.FlexibleRightMargin|UIViewAutoresizing.FlexibleLeftMargin;
            vw.Layer.CornerRadius = 10;
            vw.BackgroundColor = UIColor.FromRGBA(1, 1, 0.6f, 1);
            var lb = new UILabel(new CGRect(25, 12, 350, 20));
            lb.AutoresizingMask = UIViewAutoresizing.FlexibleRightMargin|UIViewAutoresizing.FlexibleLeftMargin;
            lb.TextColor = UIColor.Black;    
            vw.AddSubview(lb);
            super.AddSubview(vw);

            hack_selection.selection_view = vw;
            hack_selection.selection_label = lb;
            status_view = vw;
            status_label = lb;

            hack_selection.selection_view.Alpha = 0;
            UIView.Animate(0.2, () => {
                hack_selection.selection_view.Alpha = 1;
                }, () => {
                }
            );
            }
        hack_selection.selection_view.Alpha = alpha;
        hack_selection.selection_label.Text = String.Format("Checking for publicly available charts...");
        }

    static MView actionView;

    public static void accept_track() {
        if(SceneController.test_bezier) {
            Embellishment.do_bezier();
            }
        }

    /// <summary>
    /// When the popover repositions, presents it again from a 1 by 1 rect at the centre of vw,
    /// inside the view it is handed.
    /// </summary>
    class PopoverDelegate : UIPopoverControllerDelegate {
        UIView vw;

        public PopoverDelegate(UIView vw) {
            this.vw = vw;
            }
        public override void WillReposition (UIPopoverController pc, ref CGRect rect, ref UIView view) {
            pc.PresentFromRect(new CGRect(vw.Frame.Width/2, vw.Frame.Height/2, 1, 1), view, 0, true);
            }
        }

    /// <summary>
    /// The current download banner and its label; hide_downloading clears them only when it removes
    /// this same banner.
    /// </summary>
    public UIView download_view;
    public UILabel download_label;
    
    /// <summary>
    /// An alpha of 0 calls outline_feedback_hide instead of touching the banner. Otherwise a yellow
    /// 400 by 44 banner is built once and faded in over 0.2, and its alpha is then set.
    /// </summary>
    public void show_prcctext(string file, float alpha, bool multi) {
        var hack_selection = SceneController.instance.chartTableController.native;
        if(alpha == 0) {
            hack_selection.outline_feedback_hide();
            return;
            }
        if(download_view == null) {
            var super = VC.View;
            int w = 400, h = 44;
            var vw = new UIView(new CGRect((super.Bounds.Width - w)/2, 33, w, h));
            vw.AutoresizingMask = UIViewAutoresizing.FlexibleRightMargin|UIViewAutoresizing.FlexibleLeftMargin;
            vw.Layer.CornerRadius = 10;
            vw.BackgroundColor = UIColor.FromRGBA(1, 1, 0.6f, 1);
            var lb = new UILabel(new CGRect(25, 12, 350, 20));
            lb.AutoresizingMask = UIViewAutoresizing.FlexibleRightMargin|UIViewAutoresizing.FlexibleLeftMargin;
            lb.TextColor = UIColor.Black;    
            vw.AddSubview(lb);
            //cancel button
            var bz = new UIButton(UIButtonType.Custom);
            // The 40 by 40 button sits at the right edge, x = 400 - 40 = 360, and is shown only
            // when multi is true.
            bz.Frame = new CGRect(w - 40, 2, 40, 40);
            bz.SetImage(UIImage.FromFile("cancel_black_plain.png"), UIControlState.Normal);
            bz.AutoresizingMask = UIViewAutoresizing.FlexibleRightMargin; 
            bz.ShowsTouchWhenHighlighted = true;
            // Cancels the download and removes the banner. download_view is cleared with it, so
            // the next show_prcctext call builds a new one.
            bz.TouchUpInside += (o, e) => {
                var btn = o as UIButton;
                ChartDownloader.cancel_now();
                if(btn != null && btn.Superview != null && btn.Superview.Superview != null)
                    hide_downloading(btn.Superview);
                };
            bz.Hidden = !multi;
            vw.AddSubview(bz);
            super.AddSubview(vw);

            download_view = vw;
            download_label = lb;

            download_view.Alpha = 0;
            UIView.Animate(0.2, () => {
                download_view.Alpha = 1;
                }, () => {
                }
            );
            }
        download_view.Alpha = alpha;
        }

    /// <summary>
    /// A null view only logs a warning when a banner is still up. The fields are cleared only when
    /// vw is the current banner, so removing an older banner does not drop a newer one.
    /// </summary>
    public void hide_downloading(UIView vw) {
        if(vw == null) {
            if(download_view != null) {
                OBLADOR.Log.imsg("WARNING DOWNLOAD VIEW WILL BE LEFT DANGLING");
                }
            return;
            }
        if(download_view == vw) {
            download_view = null;
            download_label = null;
            }
        if(vw.Superview != null) {
            vw.RemoveFromSuperview();
            }
        }

    /// <summary>
    /// Shows the text, then after 2000 through setTimeout removes the banner captured now.
    /// </summary>
    public void download_error(string text) {
        if(download_label == null) return;
        download_label.Text = text;
        var cur_lb = download_label;
        var cur_vw = ExtraUI.instance.download_view;
        this.setTimeout("download_text", () => {
            // Comparing labels tells whether a newer banner replaced this one during the wait.
            if(download_label != cur_lb) return; //ignore if new download was started
            hide_downloading(cur_vw);
            }, 2000);
        }

    public void set_prcctext(string txt) {
        if(download_label == null) return;
        download_label.Text = txt;
        }

    /// <summary>
    /// With a banner up, only its text changes and it is not hidden afterwards. Otherwise a banner
    /// without a cancel button is shown, then download_error sets the text and hides it after 2000.
    /// </summary>
    public void chart_error(string txt) {
        if(download_label != null) {
            set_prcctext(txt);
            return;
            }
        instance.show_prcctext(txt, 1, false);
        download_error(txt);
        }

    /// <summary>
    /// Same reuse-or-create pattern, using actionView4.
    /// </summary>
    public void show_chart_menu() {
        if(actionView4 != null) {
            actionView4.Hidden = false;
            return;
            }
        var av = new ActionView4();
        VC.View.AddSubview(av);
        av.PositionSubView();
        av.animate_in();
        actionView4 = av;
        }

    public void hide_chart_menu() {
        if(actionView4 == null) return;
        actionView4.RemoveFromSuperview();
        actionView4 = null;
        }
    /// <summary>
    /// Static, so these menus are shared across instances and outlive any single one.
    /// </summary>
    static MView actionView2;
    public static MView actionView3;
    public static MView actionView4;

    /// <summary>
    /// Same reuse-or-create pattern, using actionView5.
    /// </summary>
    public void show_track_select() {
        if(actionView5 != null) {
            actionView5.Hidden = false;
            return;
            }
        var av = new ActionView5();
        VC.View.AddSubview(av);
        av.PositionSubView();
        av.animate_in();
        actionView5 = av;
        }

    public void hide_track_select() {
        if(actionView5 == null) return;
        actionView5.RemoveFromSuperview();
        actionView5 = null;
        }

    public static MView actionView5;

    /// <summary>
    /// Same flow as show_settings but with TilesetInfoVC: the argument is replaced by
    /// XEnv.idiomIsPad, and it opens as a centred popover on pad or a closable modal elsewhere.
    /// </summary>
    public void show_tileset_info(bool ispad) {
        ispad = XEnv.idiomIsPad;
        var gv = SceneVC.instance.View;
        var vc = new TilesetInfoVC();
        var nc = new UINavigationController(vc);
        if(ispad) {
            var pv = new UIPopoverController(nc);
            popover_size = new CGSize(512, 682);
            popover = pv;
            popover.PresentFromRect(new CGRect(gv.Bounds.Width/2, gv.Bounds.Height/2, 1, 1), gv, 0, true);
            }
        else {
            vc.show_close();
            vc.dismiss = (a) => {
                vc.DismissViewController(true, null);
                };
            VC.PresentViewController(nc, true, () => {
                });
            }
        }

    UIView status_view;
    UILabel status_label;

    /// <summary>
    /// Flips the global selection mode; turning it on zooms the viewport to the tiled underlay's
    /// scale for level 8, and turning it off leaves the zoom as it is.
    /// </summary>
    public void toggle_selection_mode(bool ispad) {
        ispad = XEnv.idiomIsPad;
        SceneController.selection_mode = !SceneController.selection_mode;
        if(SceneController.selection_mode) {
            var sc = Geography.tiled_underlay.zoom_forlevel(8);
            TouchMove.instance.viewport_ani_scale(sc);
            }
        }
    }
}
