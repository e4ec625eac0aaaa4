/*
 * Decides which raster tiles of one chart should be live around the current view centre, and
 * removes the rest. A retile pass first clears every tile's wanted flag. It then asks
 * desired_tilespec for the centre tile and walks outward ring by ring through try_one_radius,
 * try_one_vert and try_one_horiz. Each tile inside the chart's pixel bounds goes to want_node,
 * which marks an existing tile wanted or builds a new one. Tiles still unwanted at the end are
 * hidden and killed if they have a drawable. The tiles dictionary, the retile_queue field set at
 * the start of each pass and last_scale are shared across these calls.
 */
using System;
using System.Collections.Generic;
using Foundation;
using UIKit;
using MonoTouch.Dialog;
using OBLADOR;
using System.Web;
using Newtonsoft.Json;
using OpenTK;

#nullable enable

namespace LordaRel.IOSLib
{
    public class TiledChart
    {
        /// <summary>
        /// Size of the per-row scratch array. Rows are stored at HALF_DIM + row, and row only spans
        /// -LIMIT_RADIUS..LIMIT_RADIUS, so indices 5..15 are used.
        /// </summary>
        private const int MAX_DIM = 20;
        private const int HALF_DIM = 10;
        /// <summary>
        /// Largest ring radius walked in one pass. The walk can also stop sooner once a whole ring
        /// places no tile.
        /// </summary>
        private const int LIMIT_RADIUS = 5;

        /// <summary>
        /// Per-row progress for one traversal. Only the centre entry's sc_level, sc_x and sc_y are
        /// filled and read. The other entries use mid_done, left_count and right_count to remember
        /// how far their row has already been extended.
        /// </summary>
        struct TilerRowInfo
        {
            public int sc_level;
            public int sc_x;
            public int sc_y;
            public bool complete;
            public bool left_done, mid_done, right_done;
            public int left_count, right_count;
        }

        public bool displayed;
        /// <summary>
        /// Live tiles, keyed by the strings built in tile_key.
        /// </summary>
        public Dictionary<string, TiledChartNode> tiles = new Dictionary<string, TiledChartNode>();
        Chart chart;
        List<TiledChartNode> retile_queue;

        public TiledChart(Chart chart)
        {
            this.chart = chart;
        }

        /// <summary>
        /// Reduction level chosen by the previous traversal. The next pass compares against it to
        /// detect a scale change.
        /// </summary>
        public int last_scale = 0;
        /// <summary>
        /// Maps a level to a reduction as 4 - level, so level 1 gives reduction 3.
        /// reduction_to_level is the same formula, so each undoes the other.
        /// </summary>
        public static int level_to_reduction(int level) {
            return (4) - level;
        }
        public static int reduction_to_level(int reduction) {
            return (4) - reduction;
        }

        /// <summary>
        /// Tears down every existing tile through hide before flagging the chart as displayed
        /// again.
        /// </summary>
        public void show()
        {
            hide();
            displayed = true;
        }

        /// <summary>
        /// Hides and kills each tile from a snapshot list, so node calls that alter the dictionary
        /// cannot disturb the enumeration.
        /// </summary>
        public void hide()
        {
            List<TiledChartNode> extra_nodes = new List<TiledChartNode>();
            foreach (TiledChartNode node in tiles.Values)
            {
                extra_nodes.Add(node);
            }

            foreach (TiledChartNode node in extra_nodes)
            {
                node.hide();
                node.die();
            }
            displayed = false;
        }

        public void unhide()
        {
            displayed = true;
        }

        /// <summary>
        /// Hands the same queue to each tile's own remesh.
        /// </summary>
        public void remesh(List<TiledChartNode> remesh_queue)
        {
            foreach (TiledChartNode node in tiles.Values)
            {
                node.remesh(remesh_queue);
            }
        }

        public void retile_new(List<TiledChartNode> retile_queue)
        {
            retile_traverse(retile_queue);
        }

        void retile_traverse(List<TiledChartNode> rqueue)
        {
            retile_queue = rqueue;
            List<TiledChartNode> extra_nodes = new List<TiledChartNode>();
            foreach (TiledChartNode node in tiles.Values)
            {
                // Starts every tile as unwanted. Only tiles reached by the walk below are set back
                // to wanted by want_node.
                node.prcc_wanted = false;
            }

            TilerRowInfo[] arr = new TilerRowInfo[MAX_DIM];

            // The centre tile spec goes into the centre slot of the row array, where try_one_vert
            // reads it.
            desired_tilespec(out arr[HALF_DIM].sc_level, out arr[HALF_DIM].sc_x, out arr[HALF_DIM].sc_y);
            int new_scale = arr[HALF_DIM].sc_level;
            // A level change counts only when SceneController.cross_faded() is also true.
            // Background change requests are then blocked for the rest of the pass and re-enabled
            // after the cleanup.
            bool scale_changed = new_scale != last_scale && SceneController.cross_faded();
            if (scale_changed)               {
                Background.instance.changeRequestsAllow = false;
            }

            bool done_some = true;
            // Radius 0 is the centre tile alone. The loop ends after LIMIT_RADIUS, or after the
            // first ring in which no tile fell inside the chart.
            for (int radius = 0; radius <= LIMIT_RADIUS && done_some; radius++)
            {
                done_some = false;
                try_one_radius(radius, ref arr, ref done_some);
            }

            foreach (TiledChartNode node in tiles.Values)
            {
                // Wanted tiles survive unless a forced refresh is pending, in which case every
                // tile goes on the removal list.
                if(node.prcc_wanted && !chart.force_refresh) {
                    continue;
                }
                extra_nodes.Add(node);
            }
            // Clearing the dictionary after the unwanted list is built means every tile is created
            // fresh next pass; on a forced refresh every current tile is put in that list and hidden
            // below.
            if (chart.force_refresh) {
                tiles.Clear();
                chart.force_refresh = false;
            }
            foreach (TiledChartNode node in extra_nodes)
            {
                // Tiles without a drawable are neither hidden nor killed here.
                if(node.drawable == null)
                    continue;
                node.hide();
                node.die();
            }

            if(scale_changed)
                Background.instance.changeRequestsAllow = true;
            // Remembered so the next pass can tell whether the level changed.
            last_scale = new_scale;
        }

        /// <summary>
        /// Visits row 0, then the row pair at -r_up and +r_up for each r_up up to the radius. A row
        /// is therefore first reached when the radius equals its distance from centre, and
        /// revisited on every larger radius.
        /// </summary>
        void try_one_radius(int radius, ref TilerRowInfo[] arr, ref bool done_some)
        {
            try_one_vert(radius, 0, 0, 0, ref arr, ref done_some);

            for (int r_up = 1; r_up <= radius; r_up++)
            {
                try_one_vert(radius, r_up, -1 * r_up, -1 * r_up + 1, ref arr, ref done_some);
                try_one_vert(radius, r_up, 1 * r_up, 1 * r_up + 1, ref arr, ref done_some);
            }
        }

        /// <summary>
        /// Handles one row for one radius. The first visit tries only the tile directly above or
        /// below the centre column. Later visits push left_count and right_count up to limit,
        /// trying one new column per step on each side. Because the counts persist in arr across
        /// radii, no column is tried twice. limit is sqrt(radius*radius/2 - (r_up-1)^2) + 1 with
        /// integer division; for radius 4 and r_up 1 that is sqrt(8) truncated to 2, plus 1, so the
        /// row reaches 3 columns each side.
        /// </summary>
        void try_one_vert(int radius, int r_up, int row, int prev_row, ref TilerRowInfo[] arr, ref bool done_some)
        {
            TilerRowInfo trow = arr[HALF_DIM];

            int desired_y = trow.sc_y + row + 1;

            int prev_y = trow.sc_y + prev_row + 1;
            bool no_deeper = trow.sc_level >= 6;
            TILE_SPLIT split = TILE_SPLIT.NONE;
            int upper_level = trow.sc_level;
            int upper_y = trow.sc_y + row;
            int upper_parity = upper_y % 2;
            int upper_x = trow.sc_x;
            int limit = (int)Math.Sqrt((radius * radius / 2) - (r_up-1) * (r_up-1)) + 1;
            int cell_index = HALF_DIM + row;
            if (!arr[cell_index].mid_done)
            {
                try_one_horiz(upper_level, upper_x, upper_y, split, cell_index, ref arr, ref done_some);

                arr[cell_index].mid_done = true;
            }
            else
            {
                while (arr[cell_index].left_count < limit)
                {
                    arr[cell_index].left_count++;
                    try_one_horiz(upper_level, upper_x - arr[cell_index].left_count, upper_y, split, cell_index, ref arr, ref done_some);
                }
                while (arr[cell_index].right_count < limit)
                {
                    arr[cell_index].right_count++;
                    try_one_horiz(upper_level, upper_x + arr[cell_index].right_count, upper_y, split, cell_index, ref arr, ref done_some);
                }
            }
        }

        /// <summary>
        /// Rejects negative indices and tiles starting beyond the chart image. dr is the chart
        /// pixel width of one tile, 256 * 2^level; at level 2 that is 1024, so column 3 is tried
        /// only when pix_width exceeds 3072. done_some is set only for tiles that pass these
        /// checks.
        /// </summary>
        void try_one_horiz(int level, int x, int y, TILE_SPLIT split, int ar, ref TilerRowInfo[] arr, ref bool done_some)
        {
            if (x < 0 || y < 0)
                return;
            int dr = 256;
            for (int i = level; i > 0; i--)
                dr *= 2;
            if (x * dr >= chart.pix_width || y * dr >= chart.pix_height)
                return;
            want_node(retile_queue, level, x, y, split);
            done_some = true;
        }

        /// <summary>
        /// Reuses a tile by key and marks it wanted, or builds a new one when the key is absent.
        /// </summary>
        TiledChartNode want_node(List<TiledChartNode> retile_queue, int level, int x, int y, TILE_SPLIT split)
        {
            string key = tile_key(level, x, y, split);
            if (tiles.ContainsKey(key))
            {
                TiledChartNode node = tiles[key];
                node.prcc_wanted = true;
                return node;
            }
            else
            {
                // Console trace for the single tile at level 2, column 0, row 0.
                if (level == 2 && x == 0 && y == 0)
                    System.Console.WriteLine("TRY_HORIZ {0}_{1}_{2}", level, x, y);
                return create_node(retile_queue, level, x, y, split);
            }
        }

        /// <summary>
        /// Builds the node for this chart, creates its drawable immediately and marks it wanted so
        /// the current pass keeps it.
        /// </summary>
        TiledChartNode create_node(List<TiledChartNode> retile_queue, int level, int x, int y, TILE_SPLIT split)
        {
            TiledChartNode node = new TiledChartNode(chart, this, null, chart.chart_name, level, x, y);
            node.create_drawable();
            node.prcc_wanted = true;
            return node;
        }

        /// <summary>
        /// Returns 1 regardless of latitude.
        /// </summary>
        public float limit_fudge_factor(double clat)
        {
            float zoom_fudge =  1.0f; 
            return zoom_fudge;
        }

        /// <summary>
        /// Picks the reduction from SceneController.target_level and finds which tile holds the
        /// view centre. The centre pixel is clamped to 0..pix_width and 0..pix_height. It is
        /// divided by 256, then halved once per reduction step. Pixel x 3000 at reduction 2 gives
        /// 3000/256 = 11, then 5, then 2, matching the 1024-pixel tiles try_one_horiz expects at
        /// that level.
        /// </summary>
        public void desired_tilespec(out int level, out int x, out int y)
        {
            int mtp_level = SceneController.target_level(chart);
            level = level_to_reduction(mtp_level);

            OpenTK.Vector2d cpixloc = chart.chartPixelForLL(Background.orientation.clat, Background.orientation.clon);
            int cpixloc_x = (int)cpixloc.X;
            if (cpixloc_x < 0) cpixloc_x = 0;
            if (cpixloc_x > chart.pix_width) cpixloc_x = chart.pix_width;
            int cpixloc_y = (int)cpixloc.Y;
            if (cpixloc_y < 0) cpixloc_y = 0;
            if (cpixloc_y > chart.pix_height) cpixloc_y = chart.pix_height;

            int tileloc_x = cpixloc_x / 256;
            int tileloc_y = cpixloc_y / 256;
            for (int i = level; i > 0; i--)
            {
                tileloc_x /= 2;
                tileloc_y /= 2;
            }
            x = tileloc_x;
            y = tileloc_y;
        }

        /// <summary>
        /// Joins chart name, level, column, row and split number with underscores, so keys differ
        /// per chart as well as per cell.
        /// </summary>
        public string tile_key(int level, int x, int y, TILE_SPLIT split)
        {
            string callkey = string.Format("{0}_{1}_{2}_{3}_{4}", chart.chart_name, level, x, y, (int)split);
            return callkey;
        }
    }
}

#nullable enable
