/*
 * Collects straight lines between pairs of lat/lon points and draws them together as one
 * translucent black GL_LINES mesh. add_line only records a line. scene_update rebuilds the whole
 * mesh from every recorded line and swaps it in for the previous one.
 */
using System.Collections.Generic;
using OpenTK;
using System.Dynamic;
using Foundation;
using CoreGraphics;
using OBLADOR;

namespace LordaRel.IOSLib
{
    //==========================================================================
    // NAV LINES VIEW : cursor lines on AO view
    //==========================================================================
    public class NavLinesView : MView
    {
        // MESHES
        GLMesh line_mesh = null;
        MMesh marks_mmesh = null;
        List<NavLine> lines;

        //------------------------------------------------------------
        public NavLinesView()
        {
            // The list exists before the touch listeners are registered.
            lines = new List<NavLine>();
            TouchMove.listen_scale(this);
            TouchMove.listen_move(this);
        }
        //------------------------------------------------------------
        public void add_line(LLPointD p1, LLPointD p2)
        {
            lines.Add(new NavLine(p1,p2));
        }
        //------------------------------------------------------------
        public void remove_line(NavLine line)
        {
        }
        //------------------------------------------------------------
        public void scene_update()
        {
            // The previous mesh is removed first so that repeated updates replace the lines
            // instead of drawing them twice.
            if (line_mesh != null)
            {
                RemoveDrawable(line_mesh);
                line_mesh = null;
            }

            // Line mesh
            GLMesh gm = Meshing.line_mesh();
            gm.gl_type = GL_TYPE.GL_LINES;
            gm.lineColor = new OpenTK.Vector4(0.0f, 0.0f, 0.0f, 0.2f);
            gm.lineWidth = 3;

            foreach(NavLine nl in lines)
            {
                // Both endpoints are turned into globe coordinates, so the segment is a straight
                // chord between them, not a path along the surface.
                Meshing.line_add(gm, Meshing.ll_to_xyz(nl.p1), Meshing.ll_to_xyz(nl.p2));
            }

            line_mesh = gm;
            AddDrawable(line_mesh);
        }

        //-------------------------------------------------------------------
        public override void scale_changed(bool pinched)
        {
        }
        //-------------------------------------------------------------------
        public override void move_changed()
        {
        }



    }

    //==========================================================================
    // SUPPORT CLASSES
    //==========================================================================
    public class NavLine
    {
        /// <summary>
        /// Endpoints as lat/lon points, turned into globe coordinates only when the mesh is built.
        /// </summary>
        public LLPointD p1;
        public LLPointD p2;
        public NavLine(LLPointD p1,LLPointD p2)
        {
            this.p1 = p1;
            this.p2 = p2;
        }
    }
}
