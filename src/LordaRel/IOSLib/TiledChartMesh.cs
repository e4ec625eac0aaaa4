/*
 * Builds and textures the GL mesh for one chart tile. The constructor fixes the drawing flags.
 * init_tile must come next, since it sets the owning node and lat/lon corners that build_mesh and
 * load_kap_texture read. build_mesh meshes the area between the corners. texture_mesh loads a
 * texture only for .kap files, taking a cached image file when present and otherwise a grid
 * placeholder or Chart.LoadTileTexture. Static counters per reduction level track how many tiles
 * were loaded and how many remain, with tile_unload decrementing and tile_count formatting them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Foundation;
using UIKit;
using MonoTouch.Dialog;
using System.Web;
using System.IO;
using Newtonsoft.Json;
using OpenTK;
using OBLADOR;
using LordaRel.XP.Dbg;

#nullable enable
namespace LordaRel.IOSLib {
    public class TiledChartMesh : GLMesh {
        public string chart_name;
        /// <summary>
        /// Every texture load per reduction level, never decremented.
        /// </summary>
        static int[] n_total = new int[Chart.tile_depth];
        /// <summary>
        /// Loads per reduction level minus tile_unload calls. Both arrays are indexed by
        /// tile_reduction_level, which must stay below Chart.tile_depth.
        /// </summary>
        static int[] n_cur = new int[Chart.tile_depth];
        public string filename = "none";
        /// <summary>
        /// Placeholder corners, replaced by init_tile.
        /// </summary>
        public LLPointD top_left = new LLPointD(45.0, -45.0);
        public LLPointD bot_right = new LLPointD(-45.0, 45.0);
        public TiledChartNode? outer;
        public UIImage? atlas_tiler_img;
        public string tile_name;

        public TiledChartMesh(MeshType type) {
            this.type = type;
            gl_type = GL_TYPE.GL_LINE_STRIP;
            // This later assignment is the one in effect, so tiles draw as triangle strips.
            gl_type = GL_TYPE.GL_TRIANGLE_STRIP;
            also_draw_mesh = SceneController.display_triangles;
            disable_depth = true;
            is_chart = true;
            source_projection = SOURCE_PROJECTION.MERCATOR;
            screen_projection = SceneController.screen_projection;
            animation_type = (int)ANIMATION_TYPE.OVERLAY;
            faster_draw = true;
        }

        /// <summary>
        /// The chart name doubles as filename, whose ".kap" suffix texture_mesh tests.
        /// </summary>
        public void init_tile(TiledChartNode? outer, string chart_name, LLPointD tl, LLPointD br) {
            this.outer = outer;
            top_left = tl;
            bot_right = br;
            filename = chart_name;
            this.chart_name = chart_name;
        }

        public void build_mesh(bool test) {
            Meshing.createSurface(this, source_projection, screen_projection, SceneController.MESH_SPAN, SceneController.MESH_TRIANGLE_COUNT2, top_left, bot_right, new LLPointD(0, 0));
        }

        public void texture_mesh(bool want_grid) {
            // Filenames without the .kap suffix get no texture here.
            if (filename.EndsWith(".kap")) {
                load_kap_texture(want_grid, false);
            }
        }

        /// <summary>
        /// outer must be set by init_tile before this runs, because its reduction level, tile
        /// indices and chart are read throughout.
        /// </summary>
        public void load_kap_texture(bool want_grid, bool is_pretile) {
            TiledChartNode node = outer;
            int precision_scale_drop = SceneController.legacy_fade ? 1 : 0;
            string tile_fname = MainSpace.App.chartfile("NZ", filename);
            if (filename == "03SPPC1998.kap" || filename == "03sppc1998.kap") {
                tile_fname = MainSpace.App.chartfile("PC", "03SPPC1998.kap");
            }
            // The tile name derives from the chart file and the node. fullname is where a cached
            // rendering of this tile is looked for.
            tile_name = TiledChartNode.tilename(filename, node);
            string fullname = MainSpace.App.chart_path2(tile_name);
            if (tile_name.Contains("NZ4265.kap_X_2_0_0.png")) {
                OBLADOR.Log.imsg("BAD");
            }
            Chart.reduction_to_param(node.tile_reduction_level, out int depth, out int order);


            // Counted before the branches, so pretile calls that return early are counted too.
            n_total[node.tile_reduction_level]++;
            n_cur[node.tile_reduction_level]++;
            // A cached image is used only once the chart's cache is ready and the file exists. In
            // a pretile pass an existing file means no further work.
            if (node.chart.cache_ready && File.Exists(fullname)) {
                if (is_pretile) {
                    return;
                }
                if (SceneController.log_tiling)
                    OBLADOR.Log.imsg("Chart tile loaded in C#");
                log_tile(node, tile_name, "C#");
                UIImage temp = UIImage.FromFile(fullname);
                UIImage loaded;
                // Optionally draws tile-spec test markings over the loaded image at 256 pixels.
                if (SceneController.show_tilespec2) {
                    loaded = GeoTileCache.TestOverlayBig(temp, node.tile_reduction_level, node.tile_x, node.tile_y, 256);
                }
                else {
                    loaded = temp;
                }
                // With the atlas tiler the image is kept for the atlas instead of becoming its own
                // GL texture. Otherwise it is uploaded and the UIImage disposed.
                if (SceneController.atlas_tiler) {
                    this.atlas_tiler_img = loaded;
                } else {
                    var w = loaded.Size.Width;
                    texture = new GLTexture(loaded, false, true);
                    loaded.Dispose();
                }
            } else {
                log_tile(node, tile_name, "CPP");
                // The grid placeholder is clipped to the tile's real size, min(tile_res, chart
                // pixels / tile_exp) per axis, so edge tiles of a small chart get a smaller grid.
                if (want_grid) {
                    UIImage img = UIImage.FromFile("grid256.png");
                    int actual_tile_width = System.Math.Min(Chart.tile_res, node.chart.pix_width / Chart.tile_exp);
                    int actual_tile_height = System.Math.Min(Chart.tile_res, node.chart.pix_height / Chart.tile_exp);
                    img = ImageUtil.limit_width(img, Chart.tile_res, Chart.tile_res, actual_tile_width, actual_tile_height);

                    texture = new GLTexture(img, false);
                    // Flags the texture as a grid placeholder rather than chart imagery.
                    this.grid_only = true;
                }
                else {
                    texture = Chart.LoadTileTexture(filename, outer);
                }
            }
        }

        /// <summary>
        /// Call once for each unloaded tile of reduction n, to balance the increment made at load.
        /// </summary>
        public static void tile_unload(int n) {
            n_cur[n]--;
        }
        /// <summary>
        /// Formats as "current(total) [per-level current/per-level total]". With n_cur {1,2,0} and
        /// n_total {4,2,1} the result is "3(7) [1,2,0/4,2,1]".
        /// </summary>
        public static string tile_count() {
            List<string> slist_cur = new List<string>();
            int total_cur = 0;
            foreach (int i in n_cur) {
                slist_cur.Add(i.ToString());
                total_cur += i;
            }
            List<string> slist_total = new List<string>();
            int total_total = 0;
            foreach (int i in n_total) {
                slist_total.Add(i.ToString());
                total_total += i;
            }
            string s = string.Format("{0}({1}) [{2}/{3}]", total_cur, total_total, string.Join(",", slist_cur.ToArray()), string.Join(",", slist_total.ToArray()));
            return s;
        }

        public void log_tile(TiledChartNode tile, string fullname, string where) {
        }

    }
}

#nullable enable
