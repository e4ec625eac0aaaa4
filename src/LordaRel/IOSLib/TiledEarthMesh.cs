/*
 * Builds the GL mesh for one world tile. init_tile turns level, column and row into lat/lon
 * corners and a middle point, and switches the filename to "test". build_mesh then meshes between
 * those corners through the middle point. texture_mesh fetches that tile's image from Geography
 * when the filename is "test", falling back to a generated test image. The image is either
 * uploaded to a GL texture or held for the atlas tiler; without init_tile the whole-earth image is
 * used instead.
 */
using Foundation;
using UIKit;
using MonoTouch.Dialog;
using OBLADOR;
using System.Web;
using OpenTK;
using OpenGLES;
using LordaRel.XP;
using LordaRel.XP.Dbg;

#nullable enable
namespace LordaRel.IOSLib {
    public class TiledEarthMesh : GLMesh {
        /// <summary>
        /// Left as the whole-earth image name unless init_tile replaces it with "test".
        /// </summary>
        public string filename = "earth.jpg";
        public LLPointD top_left;
        public LLPointD mid_mid;
        public LLPointD bot_right;
        public int tile_level;
        public int tile_x, tile_y;

        /// <summary>
        /// Filled by Geography.FindImage when the tile image is looked up.
        /// </summary>
        public bool was_404 = false;
        public int source;
        public UIImage? atlas_tiler_img;
        public int guid;

        public TiledEarthMesh(MeshType type) {
            this.type = type;
            gl_type = GL_TYPE.GL_LINE_STRIP;
            gl_type = GL_TYPE.GL_TRIANGLE_STRIP;
            also_draw_mesh = SceneController.display_triangles;
            source_projection = SOURCE_PROJECTION.MERCATOR;
            this.screen_projection = SceneController.screen_projection;
            disable_depth = true;
            animation_type = (int)ANIMATION_TYPE.OVERLAY;
        }

        public void build_mesh(bool test) {
            Meshing.createSurface(this, source_projection, screen_projection, SceneController.MESH_SPAN, SceneController.MESH_TRIANGLE_COUNT2, top_left, bot_right, mid_mid);
        }

        public void texture_mesh() {
            if (filename == "test") {
                UIImage? img = Geography.FindImage(source, tile_level, tile_x, tile_y, out was_404);
                // A missing image is replaced by a generated test image labelled as a null
                // texture, so the tile still gets a texture.
                if (img == null) {
                    img = GeoTileCache.GetTestImage(tile_level, tile_x, tile_y, false, "Null texture");
                }
                // The atlas tiler takes the UIImage as is. Otherwise it is uploaded, timed when
                // geo logging is on, disposed, and the mesh is remapped onto the atlas texture.
                if (SceneController.atlas_tiler) {
                    this.atlas_tiler_img = img;
                } else {
                    StopWatch watch = new StopWatch();

                    this.texture = new GLTexture(img, false);

                    if (SceneController.log_geo)
                        watch.consoleLog("GeoTile GL Upload w={0} :{1}ms", 256, watch.ElapsedMilliseconds);

                    // Clean up memory
                    img.Dispose();
                    Meshing.remesh_to_atlas(this, this.texture);
                    return;
                }
            }
            else {
                UIImage img = UIImage.FromFile("earth.jpg");
                texture = new GLTexture(img, false);
            }
        }

        /// <summary>
        /// bot_lat starts as the full Mercator span, 2 * MERC_MAX, and hspan as 360; both are
        /// halved once per level to give one row's height and one column's width. At level 1, x 1,
        /// y 0 the Mercator-space latitudes run from 85.05 to 0 with middle 42.5, and longitudes
        /// from 0 to 180 with middle 90. In Mercator mode these latitudes are converted back to
        /// geographic ones.
        /// </summary>
        public void init_tile(int level, int x, int y) {
            tile_level = level;
            tile_x = x;
            tile_y = y;

            float mmax = TiledEarth.MERC_MAX;
            float top_lat = mmax, bot_lat = mmax*2;
            float hspan = 360;
            for (int i = 0; i < level; i++) {
                bot_lat /= 2;
                hspan /= 2;
            }
            float mtop_lat = mmax - y * bot_lat;
            float mbot_lat = mmax - (y + 1) * bot_lat;
            float mmid_lat = mmax - (y + 0.5f) * bot_lat;
            if (source_projection == SOURCE_PROJECTION.MERCATOR) {
                top_left = new LLPointD(MathGeo.lat_mercator_to_equid(mtop_lat, mmax), -180 + x * hspan);
                mid_mid = new LLPointD(MathGeo.lat_mercator_to_equid(mmid_lat, mmax), -180 + (x + 0.5f) * hspan);
                bot_right = new LLPointD(MathGeo.lat_mercator_to_equid(mbot_lat, mmax), -180 + (x + 1) * hspan);
            } else {
                top_left = new LLPointD(mtop_lat, -180 + x * hspan);
                bot_right = new LLPointD(mbot_lat, -180 + (x + 1) * hspan);
            }

            // Levels 0 and 1 set point_increase to 16 and 4; deeper levels leave it unchanged.
            if (tile_level == 0)
                point_increase = 16;
            if (tile_level == 1)
                point_increase = 4;
            this.filename = "test";
        }
    }
}
