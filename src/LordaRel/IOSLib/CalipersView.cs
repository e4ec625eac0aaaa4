/*
 * Draws and edits a two-point distance-and-bearing measurement on the map as GL meshes: a green
 * sprite for point 1, a red sprite for point 2 and an orange line between them. state advances
 * from unused to one_pt to two_pt as points are placed; with one point the measurement runs from
 * the vessel to that point. A touch passes through HitTest to touch_hit, which picks the endpoint
 * or line (hit_pt) and sets selection flags. TouchBegan then records that choice per touch,
 * TouchMoved feeds it to touch_move, and TouchEnded clears it. Each update recomputes distance and
 * bearing and pushes them to the controller, while Visit runs per-frame size animations.
 */
using System;
using System.Collections.Generic;

using OBLADOR;
using LordaRel;

using UIKit;
using Foundation;
using CoreGraphics;
using OpenTK;
using CoreAnimation;

using LordaRel.C2D;
using LordaRel.XP;


namespace LordaRel.IOSLib
    {
    public class CalipersView : MView
        {
        Background bg;
        CalipersController calipers;
        public LLPointD p1_location;
        public LLPointD p2_location;
        /// <summary>
        /// Position paired with the bearing in LLBearing: the vessel while only one point is
        /// placed, otherwise point 1.
        /// </summary>
        LLPointD variation_ll;
        bool p1_selected = false;
        bool p2_selected = false;
        bool line_selected = false;
        /// <summary>
        /// Size level currently applied to each sprite by ani_update: 0 unselected, 1
        /// semi-selected, 2 selected.
        /// </summary>
        int p1_expand = 0;
        int p2_expand = 0;
        public caliper_state state = caliper_state.unused;
        /// <summary>
        /// Set when a tap pins point 1 to the vessel. It blocks dragging the whole line and is
        /// cleared when point 1 is moved.
        /// </summary>
        bool locked_to_vessel = false; // note: for positioning only
        /// <summary>
        /// Chooses great-circle over rhumb-line formulas, both in calc_bd and when drawing the
        /// line.
        /// </summary>
        bool great_circle = true;

        //*******************************************
        public bool animated_in;
        public GLMesh p1_mesh;
        public GLMesh p1_mesh_line;
        public GLMesh p2_mesh;
        public GLMesh p2_mesh_line;
        public GLMesh line_mesh;
        public GLMesh info_mesh;

        //*******************************************
        MTapGesture g1; // set point 1
        MPanGesture g2; // direct pan using MTouch

        /// <summary>
        /// Results of calc_bd; distance is multiplied by 1000 before it is reported.
        /// </summary>
        double bearing; double distance;
        /// <summary>
        /// Lat/lon of the previous touch while the line is dragged, so each move shifts both points
        /// by only the increment.
        /// </summary>
        LLPointD last_loc;
        /// <summary>
        /// Mesh recorded by ani_record before a replacement; ani_newmesh uses it to hand over a
        /// running animation.
        /// </summary>
        GLMesh old_mesh;

        bool asmesh = false;
        /// <summary>
        /// 3D endpoint positions, used for the 2D hit projection and the line distance test.
        /// </summary>
        OpenTK.Vector3d p1_3D = new Vector3d();
        OpenTK.Vector3d p2_3D = new Vector3d();

        //*******************************************
        public CalipersView(Background bg, CalipersController calipers)
            {
            this.bg = bg;
            this.calipers = calipers;
            gestures_init();
            // Registers for map scale and move notifications, which arrive as scale_changed and
            // move_changed.
            TouchMove.listen_scale(this);
            TouchMove.listen_move(this);
            SelfNoEventMatch = true;
            }

        //=====================================================
        public override void Visit(List<GLMesh> draw_list)
            {
            ani_update(); // OpenTK thread called by gl.Update
            base.Visit(draw_list);
            }


        //******************************************************************
        public void scene_update_p1(OpenTK.Vector3d vertex, LLPointD pt)
            {
            p1_location = pt;
            // A fresh sprite is built at pt on every call. If point 1 already has a mesh, only the
            // new offsets are copied into it, so its texture and any running animation stay.
            // Otherwise the new mesh is textured, added and handed to ani_newmesh; here p1_mesh is
            // null, so ani_record stores null and p1_reset returns at once.
            GLMesh mesh = Meshing.sprite_mesh();
            Meshing.createSprite(mesh, pt, 64);
            if (p1_mesh != null) 
                {
                p1_mesh.upload_offsets(mesh.offsets); 
                }
            else
                {
                ani_record(p1_mesh);
                p1_reset(false);
                mesh.texture = new GLTexture("cal_green.png");
                p1_mesh = mesh;
                AddDrawable(mesh);
                ani_newmesh(mesh, "pt1");
                }

            // The debug hit circle is rebuilt at p1_3D, which callers set before this call.
            if (show_hitarea)
                {
                p1_line_reset();
                p1_mesh_line = circle_mesh(p1_3D);
                AddDrawable(p1_mesh_line);
                }
            }

        public void p1_reset(bool animate)
            {
            if (p1_mesh == null) return;
            var mesh = p1_mesh;
            // The field is cleared before removal, so repeated resets and a later scene_update_p1
            // see no mesh. Removal from the draw list happens through the callback given to
            // RemoveMaybeAnimate.
            p1_mesh = null;
            RemoveMaybeAnimate(mesh, "pt1", animate, () =>
                RemoveDrawable(mesh));
            p1_line_reset();
            }

        void p1_line_reset()
            {
            if (p1_mesh_line == null) return;
            RemoveDrawable(p1_mesh_line);
            p1_mesh_line = null;
            }
        //******************************************************************
        public void scene_update_p2(OpenTK.Vector3d vertex, LLPointD pt)
            {
            p2_location = pt;
            GLMesh mesh = Meshing.sprite_mesh();
            Meshing.createSprite(mesh, pt, 64);
            if (p2_mesh != null) 
                {
                p2_mesh.upload_offsets(mesh.offsets); 
                }
            else
                {
                // old_mesh ends up null here, and this mesh is not p1_mesh, so neither branch of
                // ani_newmesh applies and point 2 gets no pop-in.
                ani_record(p2_mesh);
                p2_reset(false);
                mesh.texture = new GLTexture("cal_red.png");
                p2_mesh = mesh;
                AddDrawable(mesh);
                ani_newmesh(mesh, "pt2");
                }

            if (show_hitarea)
                {
                p2_line_reset();
                p2_mesh_line = circle_mesh(p2_3D);
                AddDrawable(p2_mesh_line);
                }
            }

        public void p2_reset(bool animate)
            {
            if (p2_mesh == null) return;
            var mesh = p2_mesh;
            p2_mesh = null;
            RemoveMaybeAnimate(mesh, "pt2", animate, () =>
                RemoveDrawable(mesh));
            p2_line_reset();
            }

        void p2_line_reset()
            {
            if (p2_mesh_line == null) return;
            RemoveDrawable(p2_mesh_line);
            p2_mesh_line = null;
            }

        public void scene_update_line()
            {
            // Distance and bearing are recomputed before the state check, so the status stays
            // correct with one point. The old line is always removed, but a new one is drawn only
            // with two points.
            calc_bd();
            line_reset(false);
            if (calipers.view.state != caliper_state.two_pt) return;
            GLMesh mesh = Meshing.line_mesh2();

            if (!asmesh) 
                {
                mesh.lineWidth = 3;
                mesh.lineColor = new Vector4(1f, 0.64705884f, 0f, 1f);
                // Draws the segment as a 3-wide orange polyline that follows a great circle or a
                // rhumb line, depending on great_circle.
                NavCalc.add_segment_asline(mesh, p1_location, p2_location, bearing, distance, great_circle);
                }

            line_mesh = mesh;
            InsertDrawable(mesh);
            }

        public void line_reset(bool animate)
            {
            if (line_mesh == null) return;
            var mesh = line_mesh;
            line_mesh = null;
            RemoveMaybeAnimate(mesh, "line", animate, () =>
                RemoveDrawable(mesh));
            }

        #region animation
        public bool touch_hit(OpenTK.Vector3d loc)
            {
            Log.imsg("*** TOUCH: {0} ", this.state);

            if (this.state == caliper_state.unused) return false;

            OpenTK.Vector2 p1_fl, p2_fl, pt_fl;
            // The endpoints and the touch are projected to 2D, so endpoint hits use a screen
            // radius (range_2d, 130) that does not change with zoom.
            p1_fl = TouchMove.instance.soft_project(p1_3D);
            p2_fl = TouchMove.instance.soft_project(p2_3D);
            pt_fl = TouchMove.instance.soft_project(loc);

            // The line tolerance shrinks as the display scale grows: at display_scale 2, the touch
            // must be within 0.05 of the 3D segment.
            double tolerance = 0.1 / TouchMove.instance.display_scale;
            if (this.state == caliper_state.one_pt)
                {
                Log.imsg("*** TOUCH: diff={2} dist={0} tolerance={1} ", MathStd.dist_pt_pt(p1_3D, loc), tolerance, loc - p1_3D);
                // With one point placed, touching near it claims point 2. The following drag moves
                // the state to two_pt and places point 2 there.
                if (MathStd.dist_pt_pt(p1_fl, pt_fl) < range_2d)
                    {
                    hit_pt = 2;
                    record_last(loc);
                    p2_selected = true;
                    // tmp_offset is the 2D vector from the touch to the point's center; TouchBegan
                    // applies it to the touch when it is large enough.
                    tmp_offset = p1_fl - pt_fl;
                    return true;
                    }
                }
            if (this.state == caliper_state.two_pt)
                {
                // Point 2 is tested first, so where both circles overlap the touch selects point
                // 2.
                if (MathStd.dist_pt_pt(p2_fl, pt_fl) < range_2d)
                    {
                    hit_pt = 2;
                    record_last(loc);
                    p2_selected = true;

                    tmp_offset = p2_fl - pt_fl;
                    return true;
                    }
                else if (MathStd.dist_pt_pt(p1_fl, pt_fl) < range_2d)
                    {
                    hit_pt = 1;
                    record_last(loc);
                    p1_selected = true;
                    tmp_offset = p1_fl - pt_fl;
                    return true;
                    }
                }
            // A line hit needs the touch inside the lat/lon region spanned by the two endpoints
            // and also close to the 3D segment.
            LLRegion region = new LLRegion(p1_location.lat, p2_location.lat, p1_location.lon, p2_location.lon);
            if (region.containsPoint(SceneController.geometric3D_to_ll(loc)) == false)
                {
                return false;
                }
            else if (MathStd.dist_pt_line(loc, p1_3D, p2_3D) < tolerance)
                {
                hit_pt = 3;
                record_last(loc);
                line_selected = true;
                return true;
                }
            return false;
            }

        public void touch_move(MTouch touch, OpenTK.Vector3d loc_3D, LLPointD ll, bool selected, int item_touched)
            {
                // Points are placed in order: the first call sets point 1 and the second sets
                // point 2. After that, item_touched decides what moves (1 or 2 for a point, 3 for
                // the line), and 0 moves nothing but still refreshes the line and the status.
                OpenTK.Vector3d xyz = Meshing.ll_to_xyz(ll);
            int use_pt = 0;
            if (state == caliper_state.unused)
                {
                state = caliper_state.one_pt;
                use_pt = 1;
                }
            else if (state == caliper_state.one_pt)
                {
                state = caliper_state.two_pt;
                use_pt = 2;
                }
            else
                {
                if (item_touched == 1) use_pt = 1;
                if (item_touched == 2) use_pt = 2;
                if (item_touched == 3 && !locked_to_vessel) use_pt = 3;
                }

            if (use_pt == 1)
                {
                p1_3D = loc_3D;
                scene_update_p1(xyz, ll);
                if (touch != null)
                    last_p1_2D = touch.LocationInView;
                // Moving point 1 unpins it from the vessel.
                locked_to_vessel = false;
                }
            if (use_pt == 2)
                {
                p2_3D = loc_3D;
                scene_update_p2(xyz, ll);
                if (touch != null)
                    last_p2_2D = touch.LocationInView;
                }
            if (use_pt == 3) // drags entire line
                {
                // Both ends shift by the lat/lon change since the last touch. Example: last_loc
                // (10.0, 20.0) and a touch at (10.1, 20.3) shift each end by 0.1 lat and 0.3 lon;
                // record_last then makes the next delta incremental.
                double delta_lat = ll.lat - last_loc.lat;
                double delta_lon = ll.lon - last_loc.lon;
                scene_update_p1(xyz, new LLPointD(p1_location.lat + delta_lat, p1_location.lon + delta_lon));
                scene_update_p2(xyz, new LLPointD(p2_location.lat + delta_lat, p2_location.lon + delta_lon));
                // The 3D positions are rebuilt from the shifted lat/lon, so hit testing follows
                // the moved line.
                p1_3D =  Meshing.ll_to_xyz(p1_location);
                p2_3D =  Meshing.ll_to_xyz(p2_location);
                record_last(loc_3D);
                }

            if (state == caliper_state.one_pt)
                variation_ll = find_vessel_location();
            else
                variation_ll = p1_location;

            scene_update_line();

            // Distance is sent multiplied by 1000 as a float, with the bearing tied to
            // variation_ll.
            calipers.propagate_status((float)(distance*1000), new LLBearing((float)bearing, variation_ll));
            }

        void lock_to_vessel()
            {
            // Reached by a tap while one point exists. The placed point becomes point 2 (its 3D,
            // screen and lat/lon values are copied), and point 1 is put at the vessel, so the
            // measurement runs from the vessel. Point 2 must be set before point 1 is overwritten.
            locked_to_vessel = true;
            state = caliper_state.two_pt;
            p2_3D = p1_3D;
            last_p2_2D = last_p1_2D;
            LLPointD gps = p1_location;
            OpenTK.Vector3d gps_3d = Meshing.ll_to_xyz(gps);
            scene_update_p2(gps_3d, gps);

            gps = find_vessel_location();
            gps_3d = Meshing.ll_to_xyz(gps);
            p1_3D = gps_3d;
            scene_update_p1(gps_3d, gps);

            scene_update_line();

            calipers.propagate_status((float)(distance * 1000), new LLBearing((float)bearing, gps));
            }

        LLPointD find_vessel_location()
            {
            LLPointD gps = Navigation.the_ship.view.vessel_location();
            return gps;
            }

        public void touch_done(MTouch touch, OpenTK.Vector3d loc_3D, LLPointD ll, bool selected, int item_touched)
            {
            // The released touch is still in activeTouches here. While other fingers are still down
            // only the released point is deselected; the last finger up clears all selection.
            if (activeTouches.Count > 1)
                {
                if (item_touched == 2) p2_selected = false;
                if (item_touched == 1) p1_selected = false;
                }
            else
                {
                p1_selected = false;
                p2_selected = false;
                line_selected = false;
                // ignore_move, which is set when a tap opens the menu, is cleared only when the
                // last finger lifts.
                ignore_move = false;
                }
            }
        #endregion

        bool ignore_move = false;

        #region enlarge
        public override void scale_changed(bool pinched)
            {
            view_changed();
            }
        public override void move_changed()
            {
            view_changed();
            }

        void view_changed()
            {
            // After a pan or zoom the debug circles are dropped, because their screen positions
            // are out of date. The dragged point is then re-derived from its last screen position,
            // so it keeps its place on screen while the map moves under it.
            if (show_hitarea)
                {
                p1_line_reset();
                p2_line_reset();
                }
            active_update();
            }

        void active_set(int hit_pt, bool active)
            {
            // hit_pt values: 1 is point 1, 2 is point 2, 3 is the line; any other value changes
            // nothing.
            if (hit_pt == 1) p1_active = active;
            else if (hit_pt == 2) p2_active = active;
            else if (hit_pt == 3) p3_active = active;
            }

        void active_update()
            {
            // Only one item is updated per call, with point 1 taking priority; the line case only
            // logs.
            if (p1_active)
                {
                p1_location = Coord.View2D_to_LL(last_p1_2D.X, last_p1_2D.Y);
                p1_3D = Meshing.ll_to_xyz(p1_location);
                scene_update_p1(p1_3D, p1_location);
                scene_update_line();
                }
            else if (p2_active)
                {
                p2_location = Coord.View2D_to_LL(last_p2_2D.X, last_p2_2D.Y);
                p2_3D = Meshing.ll_to_xyz(p2_location);
                scene_update_p2(p2_3D, p2_location);
                scene_update_line();
                }
            else if (p3_active)
                {
                Console.WriteLine("P3!!!");
                }
            }

        #endregion
        #region animation2

        //*******************************************
        public void ani_newmesh(GLMesh mesh, string key)
            {
            // A pop-in runs only for a new point 1 mesh with no mesh to take over. animated_in
            // stays false until the pop-in finishes, which keeps ani_update idle.
            if (old_mesh == null && mesh == p1_mesh)
                {
                animated_in = false;
                AnimatePopIn(mesh, key, 0, () => 
                    {
                    animated_in = true;
                    });
                }
            else if (old_mesh != null && ani_reuse_animation(old_mesh, mesh, key))
                {
                }
            }

        public void ani_record(GLMesh mesh)
            {
            old_mesh = mesh;
            }

        public bool ani_reuse_animation(GLMesh mesh1, GLMesh mesh2, string key)
            {
            if (mesh1 == null || mesh2 == null) return false;
            // Returns true only when the animator's swapObj accepts moving the animation from
            // mesh1 to mesh2.
            if (!POPAnimator.sharedAnimator.swapObj(mesh1, mesh2)) return false;
            Log.imsg("ANIMATION SWAPPED TO NEW MESH");
            return true;
            }

        public void ani_update()
            {
            // Sizes change only after the pop-in has finished, so resizing never overlaps it.
            if (!animated_in) return;
            int newv_expand = 0; int newl_expand = 0;
            // Any selection raises both sprites to level 1 and the selected one to level 2.
            // Example: dragging point 2 gives point 1 level 1 and point 2 level 2; with nothing
            // selected, both return to 0.
            if (p1_selected || p2_selected || line_selected) newv_expand = newl_expand = 1;
            if (p1_selected) newv_expand = 2;
            if (p2_selected) newl_expand = 2;
            // An animation starts only when a level changes, so the per-frame calls do not restart
            // it.
            if (newv_expand != p1_expand)
                {
                ani_run_resize(p1_mesh, "pt1", p1_expand, newv_expand);
                p1_expand = newv_expand;
                }
            if (newl_expand != p2_expand)
                {
                ani_run_resize(p2_mesh, "pt1", p2_expand, newl_expand);
                p2_expand = newl_expand;
                }
            }

        public void ani_run_resize(GLMesh mesh, string name, int cur, int want)
            {
            // Levels outside 0-2 start no animation.
            switch (want)
                {
                case 2: AnimateSelected(mesh, name, null); break;
                case 1: AnimateSemiSelected(mesh, name, null); break;
                case 0: AnimateUnselected(mesh, name, null); break;
                }
            }

        #endregion

        //*******************************************
        #region highlighting

        bool p1_active;
        bool p2_active;
        bool p3_active;
        OpenTK.Vector2 tmp_offset;

        /// <summary>
        /// Last screen positions of each point while it is dragged; active_update maps them back to
        /// lat/lon after the map moves.
        /// </summary>
        LordaRel.C2D.CCPoint last_p1_2D, last_p2_2D;

        public void calc_bd()
            {
            LLPointD v1, v2;
            // With two points the measurement runs from p1 to p2; otherwise it runs from the
            // vessel to point 1.
            if (state == caliper_state.two_pt)
                {
                v1 = p1_location;
                v2 = p2_location;
                }
            else
                {
                v1 = find_vessel_location();
                v2 = p1_location;
                }
            if (great_circle)
                {
                distance = NavCalc.DistanceGS(v1, v2);
                bearing = NavCalc.BearingGS(v1, v2);
                }
            else
                {
                distance = NavCalc.DistanceRL(v1, v2);
                bearing = NavCalc.BearingRL(v1, v2);
                }
            }

        void record_last(OpenTK.Vector3d loc)
            {
            last_loc = SceneController.geometric3D_to_ll(loc);
            }

        //*******************************************
        public void reset_all()
            {
            // Endpoints and line are removed with animation and the state returns to unused, so
            // the next placement starts again at point 1. Setting animated_in to false keeps
            // ani_update idle until the next pop-in.
            p1_reset(true);
            p2_reset(true);
            line_reset(true);
            state = caliper_state.unused;
            animated_in = false;
            p1_selected = p2_selected = line_selected = false;
            p1_expand = p2_expand = 0;
            }

        //*******************************************************
        #region MCalipers 2.0

        Dictionary<MTouch, int> activeTouches = new Dictionary<MTouch, int>();

        public override MView HitTest(CoreGraphics.CGPoint pt2D,
            LLPointD ptLL, double timestamp)
            {
            // Unused calipers never take a touch. Otherwise the point is converted to 3D and
            // tested against the endpoints and the line, and a hit returns this view.
            if (state == caliper_state.unused) return null;
            if (!UserInteractionEnabled || ObjectInteractionEnabled) return null;

            Log.imsg("CALIPERS TEST: {0}", ptLL);
            if (touch_hit(Meshing.ll_to_xyz(ptLL)))
                {
                return this;
                }

            return null;
            }
        
        public override bool TouchBegan(MTouch touch, double timestamp)
            {
            // hit_pt comes from the touch_hit just run by HitTest, so HitTest must come before
            // TouchBegan for the same touch. Dictionary.Add throws if the touch is already
            // recorded.
            activeTouches.Add(touch, hit_pt);
            // The offset is applied once and then cleared. Example: a point at (500,300) and a
            // touch at (520,310) give (-20,-10), length about 22.4, which is above 10, so it is
            // applied; a length of 10 or less is not applied.
            if (tmp_offset.Length > 10)
                {
                touch.xy_offset = (LordaRel.C2D.CCPoint)tmp_offset;
                tmp_offset = new OpenTK.Vector2(0,0);
                }
            active_set(hit_pt, true);
            Log.imsg("************ TOUCHBEGIN {0}", touch.GetHashCode());
            return base.TouchBegan(touch, timestamp);
            }

        public override void TouchMoved(MTouch touch, double timestamp)
            {
            base.TouchMoved(touch, timestamp);
            // Touches that TouchBegan did not record are only logged; a recorded touch moves the
            // item it started on.
            if (!activeTouches.ContainsKey(touch))
                {
                Log.imsg("************ TOUCHMOVE CAL {0} !!BADNESS1", touch.GetHashCode());
                }
            else
                {
                var item_touched = activeTouches[touch];
                Log.imsg("Calipers {0}", touch.Location);
                touch_move(touch, Meshing.ll_to_xyz(touch.Location), touch.Location, false, item_touched);
                }
            }

        public override void TouchEnded(MTouch touch, double timestamp)
            {
            base.TouchEnded(touch, timestamp);
            if (!activeTouches.ContainsKey(touch))
                {
                Log.imsg("************ TOUCHEND CAL BADNESS2");
                }
            else
                {
                var item_touched = activeTouches[touch];
                // The item is deactivated before touch_done, and the touch is removed only
                // afterwards, because touch_done counts this touch in activeTouches.
                active_set(item_touched, false);
                touch_done(touch, Meshing.ll_to_xyz(touch.Location), touch.Location, false, item_touched);
                activeTouches.Remove(touch);
                }
            }

        //*******************************************
        public void gestures_init()
            {
            g1 = new MTapGesture(delegate(MTapGesture g)
                {
                // Began marks the gesture as wanted. Ended pins point 1 to the vessel when one
                // point exists; otherwise it sets ignore_move and opens the caliper menu.
                switch (g.State)
                    {
                    case MGestureState.Began:
                        g.wanted = true;
                        break;
                    case MGestureState.Ended:
                        if (state == caliper_state.one_pt)
                            {
                            lock_to_vessel();
                            }
                        else
                            {
                            ignore_move = true;
                            calipers.menu_action();
                            }
                        break;
                    };
                });

            AddGestureRecognizer(g1);
            }

        public void unselect()
            {
            // Clearing the flags lets the next ani_update shrink the sprites back to level 0.
            p1_selected = false;
            p2_selected = false;
            line_selected = false;
            }

        #endregion

        /// <summary>
        /// Screen radius for endpoint hits, in soft_project units; it also sets the debug circle's
        /// size.
        /// </summary>
        float range_2d = 130f;
        /// <summary>
        /// Turns on debug circles around the endpoints that show the range_2d hit area.
        /// </summary>
        public bool show_hitarea = false;
        /// <summary>
        /// Last hit found by touch_hit (1 point 1, 2 point 2, 3 line); TouchBegan stores it per
        /// touch.
        /// </summary>
        int hit_pt = 0;

        GLMesh circle_mesh(OpenTK.Vector3d pt_3D)
            {
            OvCircle dbg = new OvCircle();
            dbg.range_2d = range_2d;
            dbg.build_mesh(false);
            var pt_fl = TouchMove.instance.soft_project(pt_3D);
            var size = SceneController.ScreenSize();
            var r = SceneVC.instance.View.Bounds; // GL part that fits into the overallrange 
            // The projected point is halved, then shifted by half the gap between half the screen
            // size and the GL view bounds. Example: screen (2048,1536), bounds 1000x700 and point
            // (600,400) give (300-12, 200-34) = (288,166).
            dbg.mesh.layer_Position = new CoreGraphics.CGPoint(pt_fl.X / 2 - (size.X/2 - r.Width)/2, pt_fl.Y/2 - (size.Y/2 - r.Height)/2);
            return dbg.mesh;
            }
        #endregion
        }

    }
