/*
 * Keeps the square-Mercator world tiles of one imagery source alive around the view centre, either
 * as underlay or as overlay. Each level has 2^level tiles per side. retile checks the matching
 * visibility switch, then clears every wanted flag and takes the centre tile and level from
 * desired_tilespec. It walks outward in rings as in the chart tiler. In the half of the world
 * toward the nearer pole, rows further poleward use tiles one level coarser with a north or south
 * split. want_node wraps columns across the date line and reuses, revives or creates nodes.
 * Unwanted nodes are killed, hidden and killed, or handed back to Geography for another try,
 * depending on whether they have a drawable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using UIKit;
using MonoTouch.Dialog;
using OBLADOR;
using System.Web;
using OpenGLES;
using CoreGraphics;
using LordaRel.XP;
using LordaRel.XP.Dbg;
using OpenTK;

#nullable enable
namespace LordaRel.IOSLib {
    public class TiledEarth {
        /// <summary>
        /// Row slots for the walk. Rows sit at half_dim + row, and the radius never exceeds 9, so
        /// indices 21..39 are used.
        /// </summary>
        private const int one_dim = 60;
        private const int half_dim = 30;
        /// <summary>
        /// Per-row progress. The centre entry holds the centre tile; the others hold mid_done and
        /// the left and right column counts reached so far.
        /// </summary>
        struct TilerRowInfo {
            public int sc_level;
            public int sc_x;
            public int sc_y;
            public bool complete;
            public bool left_done, mid_done, right_done;
            public int left_count, right_count;
        }

        /// <summary>
        /// Level chosen by the most recent traversal.
        /// </summary>
        public int primary_depth = 0;
        public Dictionary<string, TiledEarthNode> tiles = new Dictionary<string, TiledEarthNode>();
        public int source = 0;
        public bool overlay;
        /// <summary>
        /// Incremented by each retile call that actually traverses.
        /// </summary>
        public int retile_hitcount;
        public int nodes_hit;
        List<TiledEarthNode> retile_queue;

        public TiledEarth(int source, bool overlay) {
            this.source = source;
            this.overlay = overlay;
        }

        /// <summary>
        /// A hidden layer returns before traversing, so its tiles are neither added nor removed
        /// while it is off.
        /// </summary>
        public void retile(List<TiledEarthNode> retile_queue) {
            if (overlay == false && SceneController.showUnderlay == false)
                return;
            if (overlay == true && SceneController.showOverlay == false)
                return;
            nodes_hit = 0;

            retile_traverse(retile_queue);


            retile_hitcount++;
        }

        /// <summary>
        /// Queues every node for remeshing rather than remeshing them here.
        /// </summary>
        public void remesh(List<TiledEarthNode> remesh_queue) {
            foreach (TiledEarthNode node in tiles.Values) {
                remesh_queue.Add(node);
            }
        }





        void retile_traverse(List<TiledEarthNode> rqueue) {
            retile_queue = rqueue;
            List<TiledEarthNode> extra_nodes = new List<TiledEarthNode>();
            foreach (TiledEarthNode node in tiles.Values) {
                node.prcc_wanted = false;
            }

            TilerRowInfo[] arr = new TilerRowInfo[one_dim];
            desired_tilespec(out arr[half_dim].sc_level, out arr[half_dim].sc_x, out arr[half_dim].sc_y);
            primary_depth = arr[half_dim].sc_level;

            bool done_some = true;
            // Walks up to 3 rings, or 9 when retile_more is on.
            int limit = 3;
            if (SceneController.retile_more)
                limit *= 3;
            for (int radius = 0; radius <= limit && done_some; radius++) {
                done_some = false;
                try_one_radius(radius, ref arr, ref done_some);
            }

            foreach (TiledEarthNode node in tiles.Values) {
                if (node.prcc_wanted)
                    continue;
                extra_nodes.Add(node);
            }

            // Three outcomes for an unwanted node. Abandoned with no drawable, it is killed. Not
            // abandoned with no drawable, it stays in the dictionary and is passed to Geography's
            // retile and pending checks with extra logging. With a drawable, it is hidden and
            // killed.
            foreach (TiledEarthNode node in extra_nodes) {
                if (node.drawable == null && node.abandoned) {
                    node.die();
                    continue;
                }
                if (node.drawable == null) {
                    Geography.check_retile(node);
                    Geography.check_pending(node);
                    node.log_more = true;
                    continue;
                }
                node.hide(1);
                node.die();
            }
        }

        /// <summary>
        /// Row 0 first, then the rows at -r_up and +r_up up to the radius, as in the chart tiler.
        /// </summary>
        void try_one_radius(int radius, ref TilerRowInfo[] arr, ref bool done_some) {
            try_one_vert(radius, 0, 0, 0, ref arr, ref done_some);

            for (int r_up = 1; r_up <= radius; r_up++) {
                try_one_vert(radius, r_up, -1 * r_up, -1 * r_up + 1, ref arr, ref done_some);
                try_one_vert(radius, r_up, 1 * r_up, 1 * r_up + 1, ref arr, ref done_some);
            }
        }

        /// <summary>
        /// level_dim is the number of rows at the centre level. desired_y is the row number counted
        /// from 1, so rows beyond the top or bottom of the world are skipped; at level 2 with
        /// centre y 0, row -1 gives desired_y 0 and is dropped.
        /// </summary>
        void try_one_vert(int radius, int r_up, int row, int prev_row, ref TilerRowInfo[] arr, ref bool done_some) {
            TilerRowInfo trow = arr[half_dim];

            int level_dim = level_to_tiles(trow.sc_level);

            int desired_y = trow.sc_y + row + 1;
            if (desired_y < 1 || desired_y > level_dim) {
                return;
            }

            int prev_y = trow.sc_y + prev_row + 1;
            bool no_deeper = trow.sc_level >= 6;
            TILE_SPLIT split = TILE_SPLIT.NONE;
            int upper_level = trow.sc_level;
            int upper_y = trow.sc_y + row;
            int upper_parity = upper_y % 2;
            int upper_x = trow.sc_x;
            // Above a centre in the northern half, and below 6 levels deep, the row is drawn from
            // the next coarser level. Two fine rows share one coarse row: at level 3 with centre y
            // 2, row -1 (y 1, odd) becomes level 2 row 0 with no split, while row -2 (y 0, even)
            // becomes level 2 row 0 with the NORTH split.
            if (no_deeper == false && row < 0 && trow.sc_y < level_dim / 2) {
                upper_level--;
                upper_y = upper_y / 2;
                upper_x = upper_x / 2;
                if (upper_parity == 1) {
                    split = TILE_SPLIT.NONE;
                } else {
                    split = TILE_SPLIT.NORTH;
                }
            } else if (no_deeper == false && row > 0 && trow.sc_y > level_dim / 2) {
                upper_level--;
                upper_y = upper_y / 2;
                upper_x = upper_x / 2;
                if (upper_parity > 0) {
                    split = TILE_SPLIT.SOUTH;
                } else {
                    split = TILE_SPLIT.NONE;
                }
            }


            int prev_r_up = r_up == 0 ? 0 : r_up - 1;
            // Column reach for this row, with prev_r_up floored at 0. For radius 4 and r_up 2 it
            // is sqrt(8 - 1*2) = 2.44, truncated to 2, plus 1, giving 3 columns each side.
            int limit = (int)Math.Sqrt(radius * radius / 2 - prev_r_up * r_up) + 1;
            int cell_index = half_dim + row;
            // First visit places only the column above or below the centre. Later radii extend
            // left and right from where the stored counts left off.
            if (!arr[cell_index].mid_done) {
                try_one_horiz(upper_level, upper_x, upper_y, split, cell_index, ref arr, ref done_some);

                arr[cell_index].mid_done = true;
            } else {
                while (arr[cell_index].left_count < limit) {
                    arr[cell_index].left_count++;
                    try_one_horiz(upper_level, upper_x - arr[cell_index].left_count, upper_y, split, cell_index, ref arr, ref done_some);
                }
                while (arr[cell_index].right_count < limit) {
                    arr[cell_index].right_count++;
                    try_one_horiz(upper_level, upper_x + arr[cell_index].right_count, upper_y, split, cell_index, ref arr, ref done_some);
                }
            }
        }

        /// <summary>
        /// Unlike the chart version there is no bounds check, since want_node wraps columns. Every
        /// call counts as progress for the radius loop.
        /// </summary>
        void try_one_horiz(int level, int x, int y, TILE_SPLIT split, int ar, ref TilerRowInfo[] arr, ref bool done_some) {
            want_node(retile_queue, level, x, y, split);
            done_some = true;
        }



        /// <summary>
        /// Returns null for a stored null entry, and for an abandoned node that still has a
        /// drawable. That node is not marked wanted, so it is hidden and killed at the end of the
        /// traversal.
        /// </summary>
        TiledEarthNode want_node(List<TiledEarthNode> retile_queue, int level, int x, int y, TILE_SPLIT split) {
            // Columns wrap around the date line: a column past either edge folds onto its own
            // column, so -1 becomes the last column and tiles + 1 becomes 1.
            int tiles = level_to_tiles(level);
            x = (x % tiles + tiles) % tiles;
            string key = tile_key(level, x, y, split);

            // this.tiles is the dictionary field; the plain tiles above is the local column count.
            if (this.tiles.ContainsKey(key)) {
                TiledEarthNode node = this.tiles[key];
                if (node != null) {
                    if (node.abandoned) {
                        // An abandoned node with no drawable gets its source reapplied and is
                        // requeued through create_apply.
                        if (node.drawable == null) {
                            // un-abandon and retry, if possible.
                            node.abandoned = false;
                            node.set_source(this.source, this.overlay);
                            node.create_apply(retile_queue);
                        } else {
                            return null;
                        }
                    }
                    node.prcc_wanted = true;
                    return node;
                }
            } else {
                return create_node(retile_queue, level, x, y, split);
            }

            return null;
        }





        /// <summary>
        /// Registers the node, applies this earth's source and layer, queues its tile load through
        /// create_apply, and marks it wanted for the current pass.
        /// </summary>
        TiledEarthNode create_node(List<TiledEarthNode> retile_queue, int level, int x, int y, TILE_SPLIT split) {
            TiledEarthNode node = new TiledEarthNode(this, level, x, y, split);
            node.register();
            node.set_source(source, this.overlay);
            node.create_apply(retile_queue);
            node.prcc_wanted = true;
            return node;
        }

        /// <summary>
        /// Unlike the end of a traversal, every node is hidden and killed here, whether or not it
        /// has a drawable.
        /// </summary>
        public void discard_tiles() {
            List<TiledEarthNode> extra_nodes = new List<TiledEarthNode>();
            foreach (TiledEarthNode node in tiles.Values) {
                extra_nodes.Add(node);
            }

            foreach (TiledEarthNode node in extra_nodes) {
                node.hide(1);
                node.die();
            }
        }

        /// <summary>
        /// Latitude limit of the square Web Mercator world, atan(sinh(pi)) in degrees, about 85.05.
        /// </summary>
        public static float MERC_MAX = (float)(Math.Atan(Math.Sinh(Math.PI)) * 180 / Math.PI);
        /// <summary>
        /// Overlays use 1. Underlays use max(1, |clat|/90*4) * 0.6, which is 0.6 near the equator,
        /// 1.2 at 45 degrees and 2.4 at the poles. A larger factor raises the resolution limit in
        /// desired_tilespec and so picks a coarser level.
        /// </summary>
        public float limit_fudge_factor(double clat) {
            return overlay ? 1.0f : Math.Max(1, (float)Math.Abs(clat / 90 * 4)) * 0.6f;
        }

        /// <summary>
        /// Derives a tile count across pi from screen resolution times the per-tile resolution
        /// limit, scaled by 256 over the averaged viewport side. That count is turned into a level,
        /// capped by max_geotile_level, then restricted for the source. Higher screen_resolution
        /// gives a larger scale, fewer tiles and a lower level; retile_more shrinks the limit to
        /// 0.3 of its value, which raises the level.
        /// </summary>
        public void desired_tilespec(out int level, out int x, out int y) {
            double res = Background.orientation.screen_resolution;
            int dim = (SceneController.glport_size_px.width + SceneController.glport_size_px.height) / 2;
            float limit = Geography.TILE_RES * limit_fudge_factor(Background.orientation.clat);
            if (SceneController.retile_more)
                limit *= 0.3f;
            double desired = res * limit;
            double scale = desired / dim * 256;
            double tiles = Math.PI / scale;
            int clevel = tiles_to_level(tiles);
            if (clevel > SceneController.max_geotile_level)
                clevel = SceneController.max_geotile_level;
            clevel = GeoTileCache.restrict_level(source, clevel);

            tile_xy txy = ll_to_tilexy(Background.orientation.clon, Background.orientation.clat, clevel);
            x = txy.x;
            y = txy.y;
            level = clevel;
        }



        /// <summary>
        /// Tile column and row at one level.
        /// </summary>
        public struct tile_xy {
            public int x;
            public int y;
        }

        /// <summary>
        /// Column is the longitude fraction of the world times the tile count, truncated; lon 0 at
        /// level 2 gives 0.5 * 4 = 2. Row counts down from the top Mercator edge, so northern
        /// latitudes get small row numbers.
        /// </summary>
        public static tile_xy ll_to_tilexy(double lon, double lat, int tile_level) {
            tile_xy txy = new tile_xy();
            int tiles = level_to_tiles(tile_level);
            txy.x = (int)(((lon + 180) / 360) * tiles);

            double clat = Math.Max(-MERC_MAX, Math.Min(lat, MERC_MAX));
            double lat_merc = MathGeo.lat_equid_to_mercator(lat, MERC_MAX);
            double lat_merc_max = MathGeo.lat_equid_to_mercator(MERC_MAX, MERC_MAX);
            txy.y = (int)(((lat_merc_max - lat_merc) / (lat_merc_max * 2)) * tiles);
            return txy;
        }

        public float zoom_forlevel(int level) {
            double res = Background.orientation.screen_resolution;
            int dim = (SceneController.glport_size_px.width + SceneController.glport_size_px.height) / 2;
            float limit = Geography.TILE_RES * limit_fudge_factor(Background.orientation.clat);
            double desired = res * limit;
            double scale = desired / dim * 256;
            double tiles = Math.PI / scale;
            int clevel = tiles_to_level(tiles);

            float z = 5.08f;
            return z;
        }




        /// <summary>
        /// Keys combine source, level, column, row and split number, so a coarse tile with a split
        /// is distinct from the same tile without one.
        /// </summary>
        public string tile_key(int level, int x, int y, TILE_SPLIT split) {
            string callkey = string.Format("{0}_{1}_{2}_{3}_{4}", source, level, x, y, (int)split);
            return callkey;
        }

        /// <summary>
        /// 2^level; level 0 gives 1 and level 3 gives 8.
        /// </summary>
        public static int level_to_tiles(int level) {
            int tiles = 1;
            for (int i = 0; i < level; i++)
                tiles *= 2;
            return tiles;
        }

        /// <summary>
        /// Roughly floor(log2(tot_tiles)) but never below 1. With 20 it halves to 10, then counts
        /// 10, 5 and 2.5 as at least 2 and returns 4; with 3 it halves to 1.5 and returns 1.
        /// </summary>
        public static int tiles_to_level(double tot_tiles) {
            int tiles = 1;
            tot_tiles = tot_tiles / 2;
            while (tot_tiles >= 2.0) {
                tiles++;
                tot_tiles /= 2;
            }
            return tiles;
        }
    }
}
#nullable enable
