/*
 * Holds one named outline as a flat list of float coordinates, an index range, and the lat/lon
 * region it covers. Points are fed to expand to grow the region, after which complete derives
 * world_prop and scale from the region's latitude span. matches then accepts a point only if it
 * lies in the region and the outline's size on screen is within limits, so complete must run
 * before matches.
 */
using System.Collections.Generic;
using Foundation;
using UIKit;
using MonoTouch.Dialog;
using OBLADOR;
using System.Web;

#nullable enable
namespace LordaRel.IOSLib {
    public class outline_specs {
        public string name;
        /// <summary>
        /// Both are set to 0 by reset, which the constructor calls.
        /// </summary>
        public int n_start, n_end;
        public List<float> list = new List<float>();
        public LLRegion region;
        public double scale;
        public double world_prop;

        public outline_specs() {
            reset();
        }
        public void reset() {
            n_start = n_end = 0;
        }
        public void expand(LLPointD pt) {
            region.expand(pt);
        }
        /// <summary>
        /// world_prop is the latitude span as a share of 180 degrees and scale its inverse; a
        /// 10..55 region gives 0.25 and 4. A zero span makes scale positive infinity under double
        /// division.
        /// </summary>
        public void complete()
        {
            world_prop = (region.lat_max - region.lat_min) / 180.0;
            scale = 1.0 / world_prop;
        }
        /// <summary>
        /// Rejects points outside the region, then rejects the outline when its on-screen
        /// proportion is below 0.3 or above 4, so it matches only at moderate zoom.
        /// </summary>
        public bool matches(LLPointD pt) {
            if (!region.containsPoint(pt))
                return false;
            float sp = TouchMove.to_screenprop(world_prop);
            if (sp < 0.3)
                return false;
            if (sp > 4)
                return false;
            return true;
        }

        /// <summary>
        /// Appends one coordinate value to the flat list.
        /// </summary>
        public void Add(float coord) {
            list.Add(coord);
        }
    }
}
#nullable enable
