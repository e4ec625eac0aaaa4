/*
 * Shows a translucent amber bar 44 high across the top of the scene view with four instrument
 * cells: course, speed, VMG and time to arrival. show_nav builds it once, and hide_nav removes it
 * so the next show_nav builds a new one. Tapping anywhere on the bar stops navigation.
 * show_current_course_speed writes only the first two cells and does nothing until the bar has
 * been built at least once. NavPaneInstrumentView shows a large right-aligned value beside two
 * small stacked labels.
 */
using System;
using Mylib;
using UIKit;
using Foundation;
using OpenTK;
using CoreLocation;
using CoreGraphics;
using OBLADOR;

namespace LordaRel.IOSLib {
    public class NavPaneControllerNative {
        NavPaneController controller;
        UIView vc_view; // The SceneVC.view
        UIView nav_view;
        NavPaneInstrumentView lbl1, lbl2, lbl3, lbl4;
        UITapGestureRecognizer g1;

        public NavPaneControllerNative(NavPaneController controller) {
            this.controller = controller;
            vc_view = SceneVC.instance.View;
        }
        /* ================= Feedback ====================== */
        public void show_nav() {
            // Repeated calls while the bar exists change nothing.
            if (nav_view == null) {
                // Setup view
                UIView par = new UIView(new CGRect(
                    0, 0, vc_view.Bounds.Width, 44
                ));
                par.AutoresizingMask =
                    UIViewAutoresizing.FlexibleWidth |
                    UIViewAutoresizing.FlexibleBottomMargin;
                par.BackgroundColor = UIColor.FromRGBA(
                    1.0f, 0.8f, 0, 0.7f
                );
                vc_view.AddSubview(par);
                nav_view = par;

                // Each cell takes a quarter of the width at build time; on a 1024-wide view that
                // is 256 each.
                nfloat bw = vc_view.Bounds.Width/4;
                lbl1 = new NavPaneInstrumentView(new CGRect(
                    0, 0, bw, 44
                ));
                lbl1.set_text("000", "COG", "°M");
                par.AddSubview(lbl1);

                lbl2 = new NavPaneInstrumentView(new CGRect(
                    bw, 0, bw, 44
                ));
                lbl2.set_text("0.0", "SOG", "kt");
                par.AddSubview(lbl2);

                lbl3 = new NavPaneInstrumentView(new CGRect(
                    bw*2, 0, bw, 44
                ));
                lbl3.set_text("-.-", "VMG", "kt");
                par.AddSubview(lbl3);

                lbl4 = new NavPaneInstrumentView(new CGRect(
                    bw*3, 0, bw, 44
                ));
                lbl4.set_text("----", "TTA", "");
                par.AddSubview(lbl4);

                // The recognizer is kept in g1 so hide_nav can release it together with the bar.
                g1 = new UITapGestureRecognizer(() => {
                    OBLADOR.Log.imsg("STOP NAVIGATION");
                    Navigation.stop_nav();
                });
                par.AddGestureRecognizer(g1);
            }
            
        }
        public void hide_nav() {
            if (nav_view == null) {
                return;
            }
            nav_view.RemoveFromSuperview();
            nav_view = null;
            g1 = null;
        }

        public void show_current_course_speed(float course, float speed) {
            if (lbl1 == null) {
                return;
            }
            // "000." pads the course to three whole digits with no decimals, so 7.6 shows as
            // "008"; speed keeps one decimal, so 5.04 shows as "5.0".
            lbl1.set_main_text(
                String.Format("{0:000.}", course));
            lbl2.set_main_text(
                String.Format("{0:0.0}", speed));
        }
    }
    public class NavPaneInstrumentView: UIView {
        UILabel lbl1, lbl2, lbl3;
        /// <summary>
        /// Width in points kept on the right for the two small labels.
        /// </summary>
        int inset = 60;
        public NavPaneInstrumentView(CoreGraphics.CGRect frame)
            : base(frame) {
            // The main value fills the width left of the small labels, less a 10-point gap; in a
            // 256-wide cell it is 186 wide and the small labels start at x = 196.
            lbl1 = new UILabel(new CGRect(
                0,0,frame.Width - inset - 10, 44
            ));
            lbl1.Font = UIFont.BoldSystemFontOfSize(28);
            lbl1.TextAlignment = UITextAlignment.Right;
            AddSubview(lbl1);
            lbl2 = new UILabel(new CGRect(
                frame.Width - inset,4,inset,22
            ));
            lbl2.Font = UIFont.BoldSystemFontOfSize(14);
            AddSubview(lbl2);
            // Starts at y 20 while the label above ends at 26, so the two overlap by 6 points.
            lbl3 = new UILabel(new CGRect(
                frame.Width - inset,20,inset,22
            ));
            lbl3.Font = UIFont.BoldSystemFontOfSize(14);
            AddSubview(lbl3);
        }
        public void set_text(string txt1, string txt2, string txt3) {
            lbl1.Text = txt1;
            lbl2.Text = txt2;
            lbl3.Text = txt3;
        }
        public void set_main_text(string txt1) {
            lbl1.Text = txt1;
        }
    }
}
