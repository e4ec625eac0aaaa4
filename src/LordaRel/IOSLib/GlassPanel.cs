/*
 * Draws a modal picker: a dimmed full-screen backdrop with a rounded 3×3 grid of buttons that pops
 * in and shrinks away when dismissed. GlassPanel.ShowInView builds the backdrop and grid, attaches
 * itself to the given view and runs the show animation. A grid tap calls GlassPanel.clicked with
 * the button's id, from 1 to 9. A backdrop tap cancels with id 0. Either way the hide animation
 * runs, the views are removed, and only after that is the id raised through Tapped as
 * GlassPanelEventArgs. GraphicsUtil supplies the rounded-rectangle paths used for drawing.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using UIKit;
using CoreAnimation;

namespace LordaRel.IOSLib
{
    /// <summary>
    /// A square, rounded view that lays out nine GlassPanelButton children in a 3×3 grid. It paints
    /// the background, the pressed cells and the grid lines itself.
    /// </summary>
    public class GlassPanelMultiButton : UIView
    {
        bool pressed = false;
        public UIColor NormalColor, HighlightedColor, DisabledColor;
        List<GlassPanelButton> buttons = new List<GlassPanelButton>();

        public GlassPanelMultiButton(CGRect frame) : base(frame)
        {
            NormalColor = new UIColor((nfloat)0.55f, 0.04f, 0.02f, 1);
            HighlightedColor = UIColor.Black;
            DisabledColor = UIColor.Gray;

            Layer.CornerRadius = 14;
            Layer.MasksToBounds = true;

            // Only the width of this inset rectangle is used, so each cell is a square with side
            // (frame width − 8) / 3. For example, a 280-wide frame gives cells about 90.67 wide,
            // at x = 4, 94.67 and 185.33.
            var rf = frame.Inset(4, 4);
            var w = rf.Width / 3;
            for(int i = 0; i < 9; i++)
            {
                // The row is i / 3 and the column is i % 3. Ids run from 1 to 9, row by row, so
                // that 0 is left free to mean cancel.
                var r = new GlassPanelButton(new CGRect((nfloat)4 + ((nfloat)(i % 3)) * w, 4 + ((nfloat)(i / 3)) * w, w, w), i + 1);
                r.Tapped += (GlassPanelButton o) => {
                    // Assumes this view sits directly inside a GlassPanel. Placed anywhere else,
                    // the cast gives null.
                    var panel = this.Superview as GlassPanel;
                    panel.clicked(o.btn_id);
                };
                AddSubview(r);
                buttons.Add(r);
            }
        }

        public event Action<GlassPanelButton> Tapped;

        /// <summary>
        /// Paints in nested layers. Every Clip intersects with the clip before it, so each gradient
        /// or fill is confined to a smaller rounded area: a light outer rim, a darker 1-point inset
        /// rim, the 4-point inset body, then a glow along the body's edge.
        /// </summary>
        public override void Draw(CGRect rect)
        {
            // First path: panel boundary
            var context = UIGraphics.GetCurrentContext();
            var frame = Bounds;
            var alpha = 1.0f;
            var col = NormalColor;

            var path1 = GraphicsUtil.MakeRoundedRectPath(frame, 14);
            context.AddPath(path1);
            context.Clip();
            using (var colorspace = CGColorSpace.CreateDeviceRGB())
            {
                var high = new CGPoint(frame.GetMidX(), 0);
                var mid = new CGPoint(frame.GetMidX(), frame.GetMidY());
                var low = new CGPoint(frame.GetMidX(), frame.GetMaxY());

                using (var outerBorder = new CGGradient(colorspace, new nfloat[]{
                    0.23f, 0.23f, 0.23f, alpha,
                    0.47f, 0.47f, 0.47f, alpha
                }, new nfloat[]{ 0, 1 }))
                {
                    context.DrawLinearGradient(outerBorder, high, low, (CGGradientDrawingOptions)0);
                }

                // Second path: inner border
                var path2 = GraphicsUtil.MakeRoundedRectPath(frame.Inset(1, 1), 13);
                context.AddPath(path2);
                context.Clip();
                using (var innerBorder = new CGGradient(colorspace, new nfloat[]{
                    0.05f, 0.05f, 0.05f, alpha,
                    0.15f, 0.15f, 0.15f, alpha
                }, new nfloat[]{ 0, 1 }))
                {
                    context.DrawLinearGradient(innerBorder, high, low, (CGGradientDrawingOptions)0);
                }

                // Third path: inner portion
                var rInside = frame.Inset(4, 4);
                var path3 = GraphicsUtil.MakeRoundedRectPath(rInside, 10);
                context.AddPath(path3);
                context.Clip();
                col.SetFill();
                context.FillRect(rInside);

                // The pressed-cell fills and grid lines are bracketed by SaveState and
                // RestoreState, so the fill colour they set does not carry over into the glow
                // pass.
                context.SaveState();

                foreach (var b in buttons)
                {
                    // Disabled buttons get no highlight even while they are pressed.
                    if (b.pressed && b.Enabled)
                    {
                        HighlightedColor.SetFill();
                        context.FillRect(b.Frame);
                    }
                }

                HighlightedColor.SetFill();
                // Both the horizontal and the vertical lines use a third of the width, so the grid
                // lines only match the cells when the frame is square, as ShowInView makes it.
                var w = (float)(frame.Width / 3);
                GraphicsUtil.FillRoundedRect(context, new CGRect((nfloat)frame.Left, (nfloat)frame.Y + (nfloat)(w * 1), (nfloat)frame.Width, (nfloat)1), 0);
                // The second line of each pair is moved back by 1 point, so that it ends exactly
                // on the 2/3 mark instead of starting there.
                GraphicsUtil.FillRoundedRect(context, new CGRect((nfloat)frame.Left, (nfloat)frame.Y + (nfloat)(w*2) - (nfloat)1, (nfloat)frame.Width, (nfloat)1), 0);
                GraphicsUtil.FillRoundedRect(context, new CGRect((nfloat)frame.Left + (nfloat)(w * 1), (nfloat)frame.Y, (nfloat)1, (nfloat)frame.Height), 0);
                GraphicsUtil.FillRoundedRect(context, new CGRect((nfloat)frame.Left + (nfloat)(w*2) - (nfloat)1, (nfloat)frame.Y, (nfloat)1, (nfloat)frame.Height), 0);
                context.RestoreState();

                // Fourth path: inside glow
                context.SetLineWidth(2);
                context.AddPath(path3);
                // Turns the body outline into a 2-point band. Because the earlier clip already
                // confines drawing to the body, only the inner half of that band shows the glow.
                context.ReplacePathWithStrokedPath();
                context.Clip();
                
                using (var glow = new CGGradient(colorspace, new nfloat[]{
                    1.0f, 1.0f, 1.0f, 0.5f,
                    0.5f, 0.5f, 0.5f, 0.5f
                }, new nfloat[]{ 0, 1 }))
                {
                    context.DrawLinearGradient(glow, high, low, (CGGradientDrawingOptions)0);
                }
            }
        }
    }

    /// <summary>
    /// Full-screen overlay that owns the backdrop and the grid, runs the show and hide animations,
    /// and reports the chosen id once it has been dismissed.
    /// </summary>
    public class GlassPanel : UIView
    {
        UIButton panelBackground;
        GlassPanelMultiButton panelButton;
        float animationOffset;
        /// <summary>
        /// Holds the last result: 1–9 for a grid button, or 0 for cancel. report_tap reads it after
        /// the hide animation finishes.
        /// </summary>
        public int btn_id;

        public event EventHandler<GlassPanelEventArgs> Tapped;

        public GlassPanel(string[] text, string[] imgs)
        {
            AutoresizingMask = UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleHeight;
        }

        /// <summary>
        /// Combines the scale with the view's current transform instead of replacing it. For
        /// example, 0.5 followed by 2.0 brings the view back to its original size.
        /// </summary>
        void ReScale(UIView vw, float x, float y)
        {
            var tfm = vw.Transform;
            tfm.Scale(x, y);
            vw.Transform = tfm;
        }

        void RepositionY(UIView vw, float yDelta)
        {
            var f = vw.Frame;
            f.Y += yDelta;
            vw.Frame = f;
        }

        /// <summary>
        /// offset is how far the grid slides down at the start and end of the animations. Call this
        /// once per panel instance, because it creates new child views on each call.
        /// </summary>
        public void ShowInView(UIView vw, float offset)
        {
            Frame = vw.Frame;
            var down = 50;

            animationOffset = offset;

            panelBackground = new UIButton(UIButtonType.Custom);
            panelBackground.Frame = Frame;
            panelBackground.AutoresizingMask = UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleHeight;
            panelBackground.BackgroundColor = UIColor.Black;
            panelBackground.TouchUpInside += (sender, e) => {
                cancel();
            };
            AddSubview(panelBackground);

            var bw = (int)(Frame.Width - 40);
            var messageWidth = bw;
            // The grid is a square of side Frame.Width − 40, centred horizontally with a 20-point
            // margin. It is raised 50 points above the vertical centre.
            var ht = bw / 3;

            panelButton = new GlassPanelMultiButton(new CGRect(20, (Frame.Height - bw) / 2 - down, bw, bw))
            {
                NormalColor = UIColor.FromRGB(200, 200, 200),
                HighlightedColor = UIColor.Gray,
                DisabledColor = UIColor.Black
            };
            AddSubview(panelButton);

            vw.AddSubview(this);

            panel_showanimate_step1();
        }

        /// <summary>
        /// Starts the grid at half size, shifted down and with the backdrop invisible. It then
        /// animates over 0.15 s back to full size and its resting position, with the backdrop at 60
        /// % opacity.
        /// </summary>
        void panel_showanimate_step1()
        {
            ReScale(panelButton, 0.5f, 0.5f);
            panelBackground.Alpha = 0;
            RepositionY(panelButton, animationOffset);

            UIView.Animate(0.15, () => {
                ReScale(panelButton, 2.0f, 2.0f);
                panelBackground.Alpha = 0.6f;
                RepositionY(panelButton, -animationOffset);
            }, () => {});
        }

        public void clicked(int id)
        {
            btn_id = id;
            panel_hideanimate_step1();
        }

        void cancel()
        {
            btn_id = 0; // ie. cancel
            panel_hideanimate_step1();
        }

        /// <summary>
        /// The grid first swells to 1.1× in 0.05 s. A timer then waits another 0.05 s before the
        /// shrink-away step starts.
        /// </summary>
        void panel_hideanimate_step1()
        {
            UIView.Animate(0.05, () => {
                ReScale(panelButton, 1.1f, 1.1f);
            }, () => {
                NSTimer.CreateScheduledTimer(0.05, (NSTimer obj) => {
                    panel_hideanimate_step2();
                });
            });
        }

        void panel_hideanimate_step2()
        {
            UIView.Animate(0.15, () => {
                panelBackground.Alpha = 0.1f;
                // Applied on top of the 1.1 swell, this leaves the grid at 0.11 of its size as it
                // slides down and the backdrop fades.
                ReScale(panelButton, 0.1f, 0.1f);
                RepositionY(panelButton, animationOffset);
            }, () => {
                panelBackground.RemoveFromSuperview();
                panelButton.RemoveFromSuperview();
                RemoveFromSuperview();

                // Subscribers are notified 0.05 s after the views are removed, so any UI they show
                // appears after the panel has gone.
                NSTimer.CreateScheduledTimer(0.05, (NSTimer obj) => {
                    report_tap();
                });
            });
        }

        void report_tap()
        {
            // With no subscriber the result is dropped without error.
            if(Tapped == null)
                return;

            Tapped.Invoke(this, new GlassPanelEventArgs(btn_id));
        }
    }

    /// <summary>
    /// Carries the selected button id to Tapped handlers. It is 1–9 for a grid button and 0 for
    /// cancel.
    /// </summary>
    public class GlassPanelEventArgs : EventArgs
    {
        readonly int _btn_id;

        public GlassPanelEventArgs(int btn_id)
        {
            _btn_id = btn_id;
        }

        public int ButtonId
        {
            get { return _btn_id; }
        }
    }

    public static class GraphicsUtil
    {
        /// <summary>
        /// Builds a closed path that starts at the middle of the left edge and arcs through the
        /// top-left, top-right, bottom-right and bottom-left corners with the given radius. A
        /// radius of 0 gives a plain rectangle.
        /// </summary>
        public static CGPath MakeRoundedRectPath(CGRect rect, float radius)
        {
            nfloat minx = rect.Left, midx = rect.Left + rect.Width / 2, maxx = rect.Right;
            nfloat miny = rect.Top, midy = rect.Y + rect.Size.Height / 2.0f, maxy = rect.Bottom;

            var path = new CGPath();

            path.MoveToPoint(minx, midy);
            path.AddArcToPoint(minx, miny, midx, miny, radius);
            path.AddArcToPoint(maxx, miny, maxx, midy, radius);
            path.AddArcToPoint(maxx, maxy, midx, maxy, radius);
            path.AddArcToPoint(minx, maxy, minx, midy, radius);
            path.CloseSubpath();

            return path;
        }

        /// <summary>
        /// Fills with whatever fill colour is current on ctx. The grid lines rely on this, setting
        /// HighlightedColor before they call it.
        /// </summary>
        public static void FillRoundedRect(CGContext ctx, CGRect rect, Single radius)
        {
            var path = GraphicsUtil.MakeRoundedRectPath(rect, radius);
            ctx.AddPath(path);
            ctx.FillPath();
        }
        
        /// <summary>
        /// Builds the same kind of rounded outline for a size×size square at the origin, starting
        /// from the middle of the right edge. A radius of size / 2 turns it into a circle.
        /// </summary>
        public static CGPath MakeRoundedPath(float size, float radius)
        {
            var mid = size / 2.0f;

            var path = new CGPath();

            path.MoveToPoint(size, mid);
            path.AddArcToPoint(size, size, mid, size, radius);
            path.AddArcToPoint(0, size, 0, mid, radius);
            path.AddArcToPoint(0, 0, mid, 0, radius);
            path.AddArcToPoint(size, 0, size, mid, radius);
            path.CloseSubpath();

            return path;
        }
    }
}
