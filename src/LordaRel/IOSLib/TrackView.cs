/*
 * Draws the personal position history as two line meshes plus a mesh of marker sprites. Active
 * segments are red and passive ones grey, and each marker is an icon with a time label.
 * scene_update runs only once until clean_refresh clears a static flag. A run removes the old
 * meshes, creates new ones, calls view_add_all_points on the track controller and then adds all
 * three to the scene. add_one_segment appends a segment to the right mesh, and delete_segment
 * drops the oldest pair of vertices from the front.
 */
using System;
using System.Linq;
using CoreGraphics;
using OpenTK;

namespace LordaRel.IOSLib
{
    //==========================================================================
    // PERSONAL TRACK VIEW : position history
    //==========================================================================
    public class TrackView : MView
    {
        //---------------------------------------------------------------------
        // DATA
        //---------------------------------------------------------------------
        Background bg;
        TrackController track_controller;
        GLMesh active_line_mesh = null;
        GLMesh passive_line_mesh = null;
        MMesh marks_mmesh = null;
        /// <summary>
        /// Static, and set by the atlas factory, so it always holds the most recently created track
        /// atlas.
        /// </summary>
        public static TexAtlas track_atlas = null;
        /// <summary>
        /// Static, so the first scene_update of any TrackView blocks later ones in every instance
        /// until clean_refresh resets it.
        /// </summary>
        private static bool once_only = false;

        //-------------------------------------------------------------------
        public TrackView(Background bg, TrackController track)
        {
            this.bg = bg;
            this.track_controller = track;
            TouchMove.listen_scale(this);
            TouchMove.listen_move(this);

        }

        public void track_init()
        {
            // Both meshes are created together, so checking only the active one is enough;
            // scene_update nulls both before calling this.
            if (active_line_mesh != null) return;

            GLMesh gm = Meshing.line_mesh();
            gm.gl_type = GL_TYPE.GL_LINES;
            gm.lineColor = new OpenTK.Vector4(1.0f, 0.5f, 0.5f, 1.0f);
            gm.lineWidth = 5;
            // Without indices the vertices are read in pairs, one pair per line. delete_segment
            // and current_segments depend on that layout.
            gm.use_indices = false; 
            active_line_mesh = gm;

            gm = Meshing.line_mesh();
            gm.gl_type = GL_TYPE.GL_LINES;
            gm.lineColor = new OpenTK.Vector4(0.6f, 0.6f, 0.6f, 1.0f);
            gm.lineWidth = 5;
            gm.use_indices = false;
            passive_line_mesh = gm;
        }
        //-------------------------------------------------------------------
        // Mesh for sprites
        //-------------------------------------------------------------------
        private void markers_init()
        {

            marks_mmesh = new MMesh(() =>
            {
                GLMesh ret = Meshing.sprite_mesh();

                ret.mesh_type = MESH_TYPE.TRACK;
                ret.type = MeshType.TRACK;
                return ret;
            },
                () => { TexAtlas ret = new TexAtlas(1024); track_atlas = ret; return ret; });

        }
        //-------------------------------------------------------------------
        // Scene: Build track
        //-------------------------------------------------------------------
        public void scene_update()
        {
            // Once only please
            if (once_only) return;
            // The flag is set before building, so a second call made during the rebuild returns at
            // once.
            once_only = true;

            // CLEANUP
            if (active_line_mesh != null)
            {
                RemoveDrawable(active_line_mesh);
                active_line_mesh = null;
            }
            if (passive_line_mesh != null)
            {
                RemoveDrawable(passive_line_mesh);
                passive_line_mesh = null;
            }
            if (marks_mmesh != null)
            {
                RemoveDrawable(marks_mmesh);
                marks_mmesh = null;
            }

            track_init();
            markers_init();
            // Runs after the meshes exist and before they are added to the scene.
            track_controller.view_add_all_points();

            // Load scene
            {
                AddDrawable(passive_line_mesh);
                AddDrawable(active_line_mesh);
                AddDrawable(marks_mmesh);
            }
            calc_alpha();
        }

        //--------------------------------------------------------------------------
        // Draw one segment
        //--------------------------------------------------------------------------
        public void add_one_segment(TrackPoint p1, TrackPoint p2)
        {
            // A missing endpoint is ignored, for example when no previous point exists yet.
            if (p1 == null || p2 == null) return;

            // Nothing is drawn unless p2 asks for a line. draw_active then picks the mesh, and
            // passive_line_mesh is present whenever active_line_mesh is because track_init makes
            // both.
            if (p2.draw_line == true && active_line_mesh != null)
            {
                Console.WriteLine("Active V={0} PAssive V={1}", active_line_mesh.vertices.Count, passive_line_mesh.vertices.Count);

                if (p2.draw_active)
                    Meshing.segment_add(active_line_mesh, p1, p2);
                else
                    Meshing.segment_add(passive_line_mesh, p1, p2);

                // A marker puts an icon sprite and a time label at p2, and each image is added
                // before the sprite that uses it.
                if (p2.showmark == true)
                {
                    Console.WriteLine("Add sprite");

                    sprite_image si = ImageUtil.sprite_icon("", 0);
                    marks_mmesh.add_image(si.image, "track icon");
                    Meshing.createSprite(marks_mmesh, p2.asLLPoint(), 16);

                    si = ImageUtil.sprite_text(DateUtil.time_format(p2.timestamp2));
                    marks_mmesh.add_image(si.image, "track text");
                    Meshing.createSprite(marks_mmesh, p2.asLLPoint(), 16, true);
                }
            }

        }
        //--------------------------------------------------------------------------
        // Delete a segment from the
        // NOTE: we have an undocumented mark sprite thing currently going on
        // Currently using diff of end pts... Not sure 100%, but is REAL DANGEROUS!!
        //--------------------------------------------------------------------------
        public void delete_segment(TrackPoint p1, TrackPoint p2)
        {
            // Refused when indices are in use or p2 carries a marker, because sprites cannot be
            // matched to a removed line. Only vertex pairs are removed.
            if (active_line_mesh.use_indices || p2.showmark == true)
            {
                Console.WriteLine("NOT VALID FOR NOW");
                return;
            }

            if (p2.draw_line == true)
            {
                if (p2.draw_active)
                {
                    if (active_line_mesh.vertices.Count > 2)
                    {
                        // Removing index 0 twice drops the first pair, which is the oldest segment
                        // when segments were added in time order. The Count > 2 test keeps at
                        // least one segment: 6 vertices (3 segments) become 4.
                        active_line_mesh.vertices.RemoveAt(0);
                        active_line_mesh.vertices.RemoveAt(0);
                        active_line_mesh.mesh_dirty = true;
                    }
                }
                else if (passive_line_mesh.vertices.Count > 2)
                {
                    passive_line_mesh.vertices.RemoveAt(0);
                    passive_line_mesh.vertices.RemoveAt(0);
                    passive_line_mesh.mesh_dirty = true;
                }
            }
        }
        //--------------------------------------------------------------------------
        // CURRENT SEGMENTS
        //--------------------------------------------------------------------------
        public int current_segments()
        {
            // Two vertices per segment, counting only the active mesh.
            return (int) active_line_mesh.vertices.Count / 2;
        }
        //--------------------------------------------------------------------------
        // For  time period change: kind of brute force and a waste for now
        //--------------------------------------------------------------------------
        public void clean_refresh()
        {
            // Clearing the static flag lets scene_update do a full rebuild.
            once_only = false;
            scene_update();
        }
        public void remesh()
        {
            clean_refresh();
        }
        //-------------------------------------------------------------------
        public override void scale_changed(bool pinched)
        {
            calc_alpha();
        }
        //-------------------------------------------------------------------
        public override void move_changed()
        {
        }
        //------------------------------------------------------------ 
        // sprite alpha
        //------------------------------------------------------------ 
        private void calc_alpha()
        {
            // Nothing to fade before the first scene_update.
            if (marks_mmesh == null) return;

            // The same alpha, from a bound of 200000, goes to every sprite mesh; the line meshes
            // keep their colours.
            float alpha = scale_alpha((float)TouchMove.instance.navigation_scale, 200000);
            foreach (GLMesh m in marks_mmesh.meshes)
            {
                m.Alpha = alpha;
            }
        }
        public void kill()
        {
        }

    }

}
