/*
 * Controls how the current chart fades with zoom and when the user may pick or switch charts.
 * pickmode_check turns the primary chart's size on screen into a scale alpha. Once the chart
 * shrinks far enough this enters pick mode, and pick_apply then selects the chart under the
 * current outline selection. scale_delta accumulates a gesture delta and, past a threshold,
 * switches to the nearest chart of neighbouring scale. All state is static and shared: chart_alpha
 * multiplies the scale alpha by the swipe alpha, and the outline colour state expires after a
 * fixed age.
 */
using System;
using System.IO;
using FenneRo;
using OBLADOR;
using LordaRel.XP.Dbg;
using OpenTK;

namespace LordaRel.IOSLib
{
    /// <summary>
    /// Holds its state in static fields, so every instance shares it; the constructor only resets
    /// the display state and records itself in instance.
    /// </summary>
    public class ToolSelect
    {
        /// <summary>
        /// normal is the resting outline state; good and bad are temporary and are reset to normal
        /// by sel_expire.
        /// </summary>
        public enum DisplayState
        {
            normal,
            good,
            bad,
        }

        // states:
        //     enter selection mode for a threefinger hold (or by picking chart name)
        //          color of outline matches that of overlap
        //     exit to new chart if unambiguous
        //     Move picked chart outline to front
        private TouchMove touches;
        public static ToolSelect instance;

        static DisplayState display_state;
        /// <summary>
        /// Once set, pickmode_check stops recomputing alpha until a chart is picked or selected.
        /// </summary>
        public static bool pick_mode = false;
        /// <summary>
        /// clib.mtime() when the outline last became good or bad; expiry and the picked fade are
        /// measured from it.
        /// </summary>
        static double pick_time = 0;

        /// <summary>
        /// Clamped to 0.001..1 by fade_apply and reset to 1 on entering pick mode and after a
        /// switch.
        /// </summary>
        private static float chart_swipe_alpha = 1f;
        /// <summary>
        /// Written by pickmode_check through calc_chart_alpha and reset to 1 when a chart is
        /// chosen.
        /// </summary>
        private static float chart_scale_alpha = 1f;

        public ToolSelect(TouchMove touches)
        {
            this.touches = touches;
            display_state = DisplayState.normal;
            instance = this;
        }

        // 3:5:2013 scale stuff has been abstracted from chartops, should be done and then this Class moved
        public static float chart_alpha()
        {
            // The product of the two alphas, for example 0.5 scale × 0.8 swipe gives 0.4; the
            // result is also recorded in last_alpha.
            float ret = chart_scale_alpha*chart_swipe_alpha;
            if (ret != last_alpha) last_alpha = ret;
            return ret;
        }
        static float last_alpha=0;

        public static float outline_alpha()
        {
            // Expiry runs first so a stale good state does not keep the picked curve alive.
            sel_expire ();
            float alpha = 0;
            // While picked, alpha falls by half per mtime unit from 1, for example 0.5 after one
            // unit. Otherwise it is 1 − 2×scale alpha: a fully shown chart gives −1, 0.25 gives
            // 0.5 and the 0.001 floor gives 0.998. So the outline appears as the chart fades; the
            // value is not clamped.
            if( ChartTableSelectX.sel_picked ()) {
                alpha = 1 - (float)((clib.mtime() - pick_time)/2);
            }
            else {
                alpha = 1 - chart_scale_alpha*2;
            }
            return alpha; // decay curve
        }

        //
        //  Alpha determination, and overrides
        //
        public static void threefinger_start ()
        {
            scale_start();
        }

        /// <summary>
        /// Refreshes the alpha and the pick or switch decisions on each scale change.
        /// </summary>
        public static void scale_propagate ()
        {
            pickmode_check();
        }

        public static void threefinger_fade_delta(float delta)
        {
            fade_apply(delta);
        }

        public static bool pick_apply(Vector2 location){
            bool ret = pick_apply_real(location);
            return ret;
        }

        static void chart_alpha_reset ()
        {
            chart_scale_alpha = 1;
            var cn = SceneController.instance.chartTableController.native;
            cn.outline_feedback_hide ();
        }

        static void pickmode_check ()
        {
            // Pick mode freezes the alpha, so nothing is recomputed until it ends.
            if (pick_mode) return;
            // confusingly named called by expected event propagator
            float prop = chart_screen_prop(Charting.primary_chart ());
            // Uses calc_chart_alpha, so an active scale override can hold the alpha at 1 and
            // prevent pick mode.
            chart_scale_alpha = calc_chart_alpha(prop);
            var cn = SceneController.instance.chartTableController.native;
            cn.outline_feedback_show(outline_alpha ());
            // Entering pick mode restores full swipe alpha and restarts background processing.
            if (want_pickmode(prop)) {
                Log.imsg("PICK MODE STARTED");
                pick_mode = true;
                chart_swipe_alpha = 1;
                Background.reset_processing();
            }
            // When the chart is huge on screen and fully faded, an automatic scale switch is
            // requested.
            if (want_switch(prop)) {
                Log.imsg("SWITCH BY SCALE??");
                ChartTableSelectX.scale_autoswitch_old(0f, true);
            }
        }

        // 0.5 is about 0.35 miles, wnz01 is about 2 miles, wnz02 8.25
        // above 25 miles (7 charts?) try jumpnext
        public static float chart_screen_prop(Chart chart)
        {
            // With no primary chart the proportion is 1, which lies inside the fully visible band.
            if (chart == null) return 1;       // No chart, set scaleable
            float scale = chart.chart_scale;
            return TouchMove.to_screenprop(scale);
        }

        // complicated by pick mode taking overrule
        public static bool scale_ok (Chart c)
        {
            // True only when the proportion is roughly between 0.399 and 25.25, where the limit
            // alpha exceeds 0.99.
            float prop = chart_screen_prop (c);
            float cscale = 0;
            chart_scale_limits (prop, ref cscale);
            return cscale > 0.99f;
        }

        private static float calc_scale_alpha (float prop)
        {
                float chart_alpha = 1.0f;
                chart_scale_limits(prop, ref chart_alpha);
                return chart_alpha;
        }

        private static float calc_chart_alpha (float prop)
        {
                // NOTE: scale_override means a scale overrides the picked chart
                float chart_alpha = 1.0f;
                chart_scale_limits(prop, ref chart_alpha);
                pick_alpha_override(prop, ref chart_alpha);
                return chart_alpha;
        }

        /// <summary>
        /// Gives 1 for proportions from 0.4 to 25. Below 0.4 the alpha ramps down, for example 0.35
        /// gives 0.5. Above 25 it ramps down, for example 37.5 gives 0.5. At 0.3 or below, and at
        /// 50 or above, it sits at the 0.001 floor.
        /// </summary>
        private static void chart_scale_limits(float prop, ref float scale_ref)
        {
            // scale is fractional of screen size so that
            // rotation doesn't enter the calculation
            float alpha;
            if (prop < .4)             // << 1hr driving, may not be seen at all
                alpha = (prop-0.3f)/.1f;
            else if(prop > 25)     // 50+ miles
                alpha = (50 - prop)/25;
            else
                alpha = 1.0f;
            // The floor is the exact value that want_pickmode and want_switch compare against.
            if (alpha < .001f)
                alpha = .001f;
            scale_ref = alpha;
        }

        private static bool want_pickmode(float prop)
        {
            // Pick mode needs both a small proportion and an alpha exactly at the floor, so an
            // override that lifts the alpha blocks it.
            return prop < 0.3f && chart_scale_alpha == .001f;
        }                                                   // should switch to different chart

        private static bool want_switch(float prop)
        {
            // The alpha only reaches the floor here when the proportion is about 49.975 or more.
            return prop > 25f && chart_scale_alpha == .001f;
        }                                                   // too close (is this compat with charttable?)

        /// <summary>
        /// Adds the delta and clamps to 0.001..1, for example 0.8 + 0.5 gives 1.
        /// </summary>
        private static void fade_apply(float delta)
        {
            chart_swipe_alpha += delta;
            if (chart_swipe_alpha < .001)
                chart_swipe_alpha = .001f;
            if (chart_swipe_alpha > 1)
                chart_swipe_alpha = 1;
        }

        /// <summary>
        /// Does nothing without an orientation, a primary chart or a non-zero scale_override. The
        /// override is cleared once the display scale drops below it or the proportion exceeds 0.4;
        /// otherwise the alpha is forced to 1.
        /// </summary>
        private static void pick_alpha_override(float prop, ref float scale_ref){
            if (Background.orientation == null)
                return;

            Chart chart = Charting.primary_chart();

            double scale_ortho = Background.orientation.display_scale; // compat 20:2013
            if (chart == null)
                return;
            if (chart.scale_override == 0)
                return;

            if (scale_ortho < chart.scale_override || prop > 0.4f) {
                Log.imsg("SCALEALPHA OVERRIDE ENDED");
                chart.scale_override = 0;
            }
            else {
                if (chart.scale_override <= scale_ortho) {       // baseline wnz02
                    scale_ref = 1.0f;
                }
            }
        }

        // test mode?
        private static bool pick_apply_real(Vector2 location){
            // Requires pick mode and a current outline selection, and returns false without
            // either.
            if (!pick_mode) return false;

            outline_specs sel = ChartOutlines.current_sel;
            if (sel == null) return false;

            string name = sel.name;
            Log.imsg("Try for chart:{0}", name);
            // The case-adjusted name is used only to look up the resource file; selection below
            // uses the original name.
            name = name.Replace("nz", "NZ");
            // A missing file marks the outline bad and leaves pick mode on, so the user can try
            // another outline.
            if (!File.Exists(MainSpace.App.resource(name))) {
                ChartTableSelectX.sel_outline(ChartTableSelectX.DisplayState.bad);
                return false;
            }

            //
            // lock it in ?
            //
            ChartTableSelectX.sel_outline(ChartTableSelectX.DisplayState.good);
            // On success the outline is marked good, the chart is selected, the scale alpha is
            // reset and pick mode ends.
            Charting.select_chartbyname (sel.name);
            Log.imsg("Chart Picked:{0}", sel.name);

            chart_alpha_reset();
            pick_mode = false;
            Log.imsg("PICK MODE ENDED");

            return true;
        }

        /// <summary>
        /// Selects directly by name, skipping the file check, and leaves pick mode the same way a
        /// successful pick does.
        /// </summary>
        public void public_chart_select(string name)
        {
            Charting.select_chartbyname(name);
            chart_alpha_reset();
            pick_mode = false;
        }

        // rt is for deciding on chart to use
        private static float rt = 0;

        /// <summary>
        /// Clears the delta that scale_delta has built up.
        /// </summary>
        private static void scale_start ()
        {
            rt = 0;
        }

        /// <summary>
        /// rt collects deltas across calls. The switcher progress is (|rt| − 0.05)/0.3 clamped to
        /// 0..1, for example rt 0.2 gives 0.5. Below |rt| 0.5 nothing switches unless force is set.
        /// If no candidate is found, rt is kept, so later deltas keep adding to it.
        /// </summary>
        public static bool scale_delta (float delta, bool force)
        {
            Log.imsg("Switch charts d={0}", delta);
            rt += delta;

            float progress = (float)((Math.Abs(rt) - .05) / .3);
            progress = Math.Max(progress, 0);
            progress = Math.Min(progress, 1);
            ExtraUI.instance.show_switcher(progress);

            if (rt >= -.5f && rt <= .5f && !force)
                return false;

            StopWatch w7 = new StopWatch();
            string new_chart = null;
            string cc = Charting.cur_chart_name();
            Chart primary_chart = Charting.primary_chart();
            var rcs = Charting.rechart_candidates ();
            // The comparer orders by descending chart_scale; scale differences under 1 truncate to
            // 0 and compare as equal. For rt ≥ 0 the list is then reversed to ascending.
            rcs.Sort(delegate (Chart a, Chart b) { return (int)(b.chart_scale - a.chart_scale); });
            if (rt >= 0)    // grow(larger scale) sort ascending
                rcs.Reverse();
            foreach (var cx in rcs)
                Log.imsg("Candidates {0} scale={1}", cx.chart_name, cx.chart_scale);
            bool match_seen = false;
            // Candidates on the wrong side of the primary chart's scale are skipped. The last
            // chart before reaching the current one wins. For example, rt > 0 with scales 10, 20,
            // 50, 80 and current 50 skips 80 and picks 20; rt < 0 with the order 80, 50, 20, 10
            // picks 80.
            foreach (Chart chart in rcs) {
                if (primary_chart != null) {
                    if (rt > 0 && chart.chart_scale > primary_chart.chart_scale)
                        continue;
                    if (rt < 0 && chart.chart_scale < primary_chart.chart_scale)
                        continue;
                }
                string ch = chart.chart_name.ToLower();
                Log.imsg("Checking {0} scale={1}", chart.chart_name, chart.chart_scale);
                // The candidate name is lowercased before comparing, so the match depends on
                // cur_chart_name returning the same case.
                if (ch == cc) {
                    match_seen = true;
                    break;
                }
                new_chart = ch;
            }
            Log.imsg("New Chart={0}", new_chart);
            select_ms = w7.ElapsedMilliseconds;
            // No candidate, or only the current chart, means nothing changes.
            if (new_chart == null || new_chart == cc)
                return false;

            rt = 0;

            ExtraUI.instance.show_switching (new_chart);
            // The switch itself is requested from the background worker, and the swipe alpha is
            // restored to full.
            Background.refolio_trigger("chart_" + new_chart);

            chart_swipe_alpha = 1;
            return true;
        }

        /// <summary>
        /// Time spent choosing the candidate in the last scale_delta call that got past the
        /// threshold.
        /// </summary>
        public static long select_ms = 0;

        /// <summary>
        /// Ends the gesture by dropping the accumulated delta and hiding the switcher.
        /// </summary>
        public static void scale_end ()
        {
            rt = 0;
            ExtraUI.instance.hide_switcher ();
        }

        //
        //  For Outline Feedback
        //
        public static void sel_outline(DisplayState state)
        {
            // Only good and bad start the expiry clock; normal leaves pick_time unchanged.
            display_state = state;
            if ( display_state != DisplayState.normal)
                pick_time = clib.mtime();
        }

        /// <summary>
        /// Opaque green for normal, white for good and red for bad, as RGBA.
        /// </summary>
        public static OpenTK.Vector4 sel_color()
        {
            if (display_state == DisplayState.normal) 
                return new Vector4(0, 1, 0, 1);
            else if (display_state == DisplayState.good)
                return new Vector4(1, 1, 1, 1);
            else
                return new Vector4(1, 0, 0, 1);
        }

        /// <summary>
        /// bad reverts to normal after 0.6 and good after 1.5, in clib.mtime units; normal never
        /// expires.
        /// </summary>
        public static void sel_expire()
        {
            if (display_state == DisplayState.normal)
                return; // no limit

            double age = clib.mtime() - pick_time;
            if (display_state == DisplayState.bad) {
                if (age > .6)
                    display_state = DisplayState.normal;
                return;
            }

            if (display_state == DisplayState.good) {
                if (age > 1.5)
                    display_state = DisplayState.normal;
                return;
            }
        }

        public static bool sel_picked()
        {
            return display_state == DisplayState.good;
        }

        /// <summary>
        /// Returns the outline to normal immediately, without waiting for expiry.
        /// </summary>
        public static void sel_reset()
        {
            sel_outline(ToolSelect.DisplayState.normal);
        }

   }
}
