/*
 * Turns touch gestures into camera state for a globe (spherical mode) or a flat 2D view: an
 * orientation quaternion, a tilt, a 2D offset and a height scale, from which display scale, eye
 * height and navigation scale are derived. Finger down, move and up handlers rotate or pan the
 * view directly, and on release they seed momentum values. momentum_event decays those values each
 * frame and applies them through apply_world_ani; the same per-frame call also plays the intro and
 * zoom animations by copying WorldAni values into the camera. Taps and long presses are cast onto
 * the sphere with unproject and intersect_surface, then routed to selection, marker moves or
 * tap_type actions. The constructor sets a static instance that the static helpers use, and scale
 * and move changes are pushed to registered MView listeners.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OBLADOR;
using LordaRel.XP;

namespace LordaRel.IOSLib
{
    public class TouchMove
    {
        /// <summary>
        /// Assigned by the constructor each time one is built. Static helpers such as mode_rescale,
        /// to_screenprop, calc_llpoint and set_viewport_ll dereference it, so a TouchMove must be
        /// constructed before they are called.
        /// </summary>
        public static TouchMove instance;

        /// <summary>
        /// Pixel divisor for finger and velocity deltas. It is evaluated once, when the object is
        /// built, from the ScreenScale of that moment.
        /// </summary>
        private float screen_max = 1000.0f * SceneController.ScreenScale;

        /// <summary>
        /// Shared by every instance. scale_propagate calls scale_changed on each entry and
        /// move_propagate calls move_changed on each entry of move_listeners. A view added twice is
        /// notified twice, and each unlisten call removes one entry.
        /// </summary>
        private static List<MView> scale_listeners = new List<MView>();
        private static List<MView> move_listeners = new List<MView>();

        /// <summary>
        /// Degrees-to-radians factor, used by reinit and reinit_location to turn latitude and
        /// longitude into tilt and spin.
        /// </summary>
        private static double kDEG2RAD = 0.01745329252;
        private static double kRAD2DEG = 57.29577951308;

        // Touch critters
        public Quaterniond m_orientation;
        /// <summary>
        /// Snapshot of the orientation at finger down. In a free-rotation drag the whole
        /// start-to-current trackball rotation is applied to this snapshot, not to the running
        /// orientation, so per-move rounding does not pile up over a drag.
        /// </summary>
        private Quaterniond m_previousOrientation;
        /// <summary>
        /// Vertical axis for the constrained (non-free) spin in OnFingerMove.
        /// </summary>
        private Vector3d sphere_axis = new Vector3d(0.0, 1.0, 0.0);
        /// <summary>
        /// Rotation from the last free-rotation drag step. start_spherical_momentum takes its axis
        /// as the fling axis.
        /// </summary>
        private Quaterniond m_lastTouchDelta;
        /// <summary>
        /// Trackball centre and radius in touch pixels, set by the constructor and read only by
        /// MapToSphere.
        /// </summary>
        private Vector2 m_centerPoint2;
        private float m_trackballRadius;
        /// <summary>
        /// Touch point at finger down. Free rotation always maps from this point, so each move
        /// recomputes the whole drag.
        /// </summary>
        private Vector2 m_fingerStart;
        private Vector2 m_fingerLast;

        // Double tap trackers
        private DateTime time_dtap;

        // Momentum culture
        private Vector3d m_momentumAxis = new Vector3d(0.0, 1.0, 0.0);
        /// <summary>
        /// Spin in radians per frame about m_momentumAxis. Tilt and zoom momentum are applied only
        /// on the decaying-momentum path, not during the intro or viewport animations.
        /// </summary>
        private double m_momentumSpeed = 0.0;
        private double m_momentumTilt = 0.0;
        private double m_momentumZoom = 0.0;

        // 2D movement
        private Vector2d m_Position2D = new Vector2d(0.0, 0.0);
        /// <summary>
        /// Raw release velocity in 2D mode. Each frame apply_world_ani adds velocity ×
        /// m_momentumSpeed / max_px to the position.
        /// </summary>
        private Vector2d m_momentum2D = new Vector2d(0.0, 0.0);

        // Changing scale
        public double height_scale = 1.0;
        // Fading in outlines
        public double display_scale = -1.0;
        /// <summary>
        /// Starts at -WORLD_SPAN, as display_scale and navigation_scale start at -1. The
        /// constructor's scale_propagate call overwrites all three through scale_recalc.
        /// </summary>
        public double eye_height = -1f * SceneController.WORLD_SPAN;
        public double navigation_scale = -1.0;
        /// <summary>
        /// Floor for height_scale, used only when SceneController.viewportLimits is on. min_scale
        /// and max_scale are hard clamps in OnScale. None of these bounds is applied by
        /// setup_location or reinit_scale.
        /// </summary>
        private float scale_target = 19.39845f;
        private float min_scale = 0.4f;
        private float max_scale = 300.0f;
        /// <summary>
        /// Tilt in radians. tilt_apply keeps it within ±π/2, but reinit and the intro animation
        /// assign it directly.
        /// </summary>
        public double m_tilt = 0;

        // Moving things
        private bool moving_thing = false;

        // Two-finger scale, 3D world panning
        private bool last_outside_sphere=true;

        // Three-finger zoom
        private bool scale_changed = false;

        // App state restore/save
        public bool intro_ani = true;
        /// <summary>
        /// Makes the status display and online check run once, on the first intro frame.
        /// </summary>
        private bool status_shown = false;
        /// <summary>
        /// Orientation and tilt from the last time move listeners were notified. record_orientation
        /// compares against these.
        /// </summary>
        Quaterniond orientation_last;
        double tilt_last;
        public WorldAni world_ani;
        /// <summary>
        /// viewport_touched sets the flag and the timestamp together. viewport_idle_for measures
        /// the time since that stamp.
        /// </summary>
        public bool viewport_dirty;
        public DateTime viewport_timestamp;
        /// <summary>
        /// While true, momentum_event plays the zoom animation instead of the intro or momentum
        /// decay. The completion callback in viewport_ani_scale clears it.
        /// </summary>
        public bool viewport_ani = false;

        /// <summary>
        /// reset_viewport sets the default view first. Persisted viewer state then overrides
        /// orientation, tilt and zoom only when its location is valid. Any persisted state turns
        /// the intro off unless SceneController.check_charts is set. scale_propagate must run last,
        /// so derived scales and listeners see the final height_scale.
        /// </summary>
        public TouchMove(float radius, Vector2 center)
        {
            TouchMove.instance = this;
            reset_viewport();

            m_trackballRadius = radius;
            m_centerPoint2 = center;

            SceneController.viewer_state vv = SceneController.instance.persisted;
            if (vv != null)
            {
                if (!vv.location_invalid)
                {
                    m_orientation = new Quaterniond();
                    m_orientation.X = vv.rot_X;
                    m_orientation.Y = vv.rot_Y;
                    m_orientation.Z = vv.rot_Z;
                    m_orientation.W = vv.rot_W;

                    m_tilt = vv.tilt;
                    height_scale = vv.zoom;
                }

                if (!SceneController.check_charts)
                {
                    intro_ani = false;
                }
            }

			// Rough...
            scale_propagate(false);
        }

        // Start view location
        public void reset_viewport()
        {
            // Default starting view. The constants are used as they stand.
            m_orientation = Quaterniond.FromAxisAngle(new Vector3d(0.0f, -0.5892999768257141f, 0.0f), 0.8079000115394592f);
            m_tilt = -0.24797280132770538;
            height_scale = 0.696832001209259f;
        }

        /// <summary>
        /// "world" and "whangarei" set identical tilt, zoom and spin. "zoom_in" multiplies
        /// height_scale by 4, so display_scale (its square) grows 16×, and "zoom_out" divides it by
        /// 4. "mob" sets a fixed zoom, and any other string changes nothing. No min/max clamp is
        /// applied here.
        /// </summary>
        void setup_location(string loc)
        {
            if (loc == "world")
            {
                m_tilt = -0.6258308291435242f;
                height_scale = 32.0f;
                m_orientation = Quaterniond.FromAxisAngle(new Vector3d(0.0f, 1.0f, 0.0f), -1.4752540588378906f);
            }
            else if (loc == "whangarei")
            {
                m_tilt = -0.6258308291435242f;
                height_scale = 32.0f;
                m_orientation = Quaterniond.FromAxisAngle(new Vector3d(0.0f, 1.0f, 0.0f), -1.4752540588378906f);
            }
            else if (loc == "zoom_in")
            {
                height_scale = height_scale * 4.0f;
            }
            else if (loc == "zoom_out")
            {
                height_scale = height_scale / 4.0f;
            }
            else if (loc == "mob")
            {
                height_scale = 37.150001525878906f;
            }
        }

        /// <summary>
        /// Applies a named preset, then recomputes derived scales and notifies listeners with
        /// pinched=false.
        /// </summary>
        public static void mode_rescale(string type)
        {
            instance.setup_location(type);
            instance.scale_propagate(false);
        }

        public static void mode_setscale(float scale)
        {
            instance.height_scale = scale;
            instance.scale_propagate(false);
        }

        public Quaterniond orientation()
        {
            return m_orientation;
        }

        /// <summary>
        /// Finger Y deltas are added with the screen's downward sign, so Y is negated to build the
        /// translation matrix.
        /// </summary>
        public Matrix4 Translation2D()
        {
            return Matrix4.CreateTranslation((float)m_Position2D.X, -((float)m_Position2D.Y), 0.0f);
        }

        #region Selection

        /// <summary>
        /// Reports a hit only in spherical mode with a current old-select element. The hit radius
        /// is 0.05 / display_scale, so it shrinks as you zoom in. For example, height_scale 2 gives
        /// display_scale 4 and a radius of 0.0125.
        /// </summary>
        private bool toucher_hit(Vector3d loc)
        {
            if (!SceneController.spherical)
                return false;

            OvOldLongPress element = SceneController.touch_oldselect;
            if (element == null)
                return false;

            return (loc - element.touch_location).Length < (0.05 / display_scale);
        }

        /// <summary>
        /// A long press on the old-select element is ignored. Otherwise it stores the screen and
        /// surface location for selection, then refreshes point selection.
        /// </summary>
        public void OnLongTap(Vector2 location)
        {
            Vector3d loc = intersect_surface(location);
            if (toucher_hit(loc))
                return;

            // Store location for selection anywhere, just sets text
            TouchSelect.instance.select_store_location(location, loc);

            // May nuke potential "store" hoverets
            TouchSelect.instance.select_points();
        }
        /// <summary>
        /// Ignored in selection mode. tap_type 2 is reset to 0 and the tap is swallowed. With
        /// calipers not yet at two points, it selects calipers at the surface point and stamps
        /// time_dtap, so a tap within the next 200 ms is dropped by OnTap. Without calipers nothing
        /// happens.
        /// </summary>
        public void OnDoubleTap(Vector2 location)
        {
            OBLADOR.Log.imsg("RX doubletap 1 {0}", location.ToString());
            if (SceneController.selection_mode)
                return;

            // I don't use these modes...
            if (SceneController.tap_type == 2)
            {
                SceneController.tap_type = 0;
                return;
            }

            // Doing something else...
            if (SceneController.calipers != null)
            {
                if (SceneController.calipers.view.state == caliper_state.two_pt)
                {
                    // This path triggers presentation of doubletap zoomer, around horizontal point
                    OBLADOR.Log.imsg("IGNORE doubletap");
                    return;
                }

                // This path doesn't do much...
                Vector3d loc = intersect_surface(location);
                OBLADOR.Log.imsg("RX doubletap 2 {0}", loc.ToString());
                TouchSelect.instance.select_calipers(loc);
                time_dtap = DateTime.Now;
                return;
            }
        }
        /// <summary>
        /// True within 200 ms of the last handled double tap. Before any double tap, time_dtap
        /// holds the DateTime default, so this is false.
        /// </summary>
        private bool double_tap_recent()
        {
            TimeSpan t = DateTime.Now - time_dtap;
            bool too_soon = t.TotalMilliseconds < 200;
            return too_soon;
        }
        /// <summary>
        /// The handlers are tried in order and the first match ends the tap: a recent double tap,
        /// selection mode (tile pick), a hit on the old-select element, a UI object hit, a chart
        /// pick, and finally tap_action. Reordering them changes which action wins for overlapping
        /// targets.
        /// </summary>
        public void OnTap(Vector2 location)
        {
            SceneController.autoHideMenuNow();
            StatusExtra(location.ToString());

            Vector3d loc = intersect_surface(location);
            if (double_tap_recent())
            {
                OBLADOR.Log.imsg("HACK: Doubletap too recent, ignoring tap??");
                return;
            }

            if (SceneController.selection_mode)
            {
                // Picks the zoom-level-8 tile under the tap. Outside spherical mode loc_as_ll
                // returns a default LLPointD, so the tile comes from that default point.
                LLPointD ll = loc_as_ll(loc);
                TiledEarth.tile_xy xy = TiledEarth.ll_to_tilexy(ll.lon, ll.lat, 8);
                OBLADOR.Log.imsg("Deletion mode tap tile.x={0} tile.y={1}", xy.x, xy.y);
                GeoPickController.StaticTilePicked(8, xy.x, xy.y);
                return;
            }

            // Touching an instrument display???
            if (toucher_hit(loc))
                return;

            // Headings?
Console.WriteLine ("HitObject();");
            if (SceneViewUI.HitObject(location))
            {
                return;
            }

            // Pressing a chart, kind of pointless...
            if (ChartTableSelectX.pick_apply(location))
            {
                return;
            }

            // Deleting?
            tap_action(loc);
        }
        /// <summary>
        /// Converts a sphere point to latitude and longitude only in spherical mode; otherwise it
        /// returns a default-constructed point. A ray miss arrives here as the zero vector and is
        /// converted like any other point.
        /// </summary>
        public LLPointD loc_as_ll(Vector3d loc)
        {
            LLPointD ret = new LLPointD();
            if (SceneController.spherical)
            {
                ret = SceneController.geometric3D_to_ll(loc);
            }
            return ret;
        }
        /// <summary>
        /// Dispatches on SceneController.tap_type. 0 resets selection and persists state, 1 moves
        /// the marker or calipers, 2 adds a label, 3 rebuilds chart outlines, and 4 adds an earth
        /// mesh at the tapped point. Any other value does nothing.
        /// </summary>
        void tap_action(Vector3d loc)
        {
            int tap_type = SceneController.tap_type;

            if (tap_type == 0)
            {
                // Nice, a place we can noop all those line display events!!
                TouchSelect.instance.select_mode_reset();

                // Persist point selection???
                SceneController.instance.state_persist();
                return;
            }
            if (tap_type == 1)
            {
                // Marker select
                move_thing_3d(loc_as_ll(loc), loc);
                return;
            }
            if (tap_type == 2)
            {
                // Label select
                LLPointD ll = loc_as_ll(loc);
                Navigation.add_label(ll);
                return;
            }
            if (tap_type == 3)
            {
                ChartOutlines op = new ChartOutlines();
                op.scene_update();
                return;
            }
            if (tap_type == 4)
            {
                // Add head
                OvSimpleEarth ball = new OvSimpleEarth();
                ball.build_mesh(false);
                ball.texture_mesh();
                ball.mesh.mesh_upload(false);

                ball.mesh.set_xyz(loc);
                Background.instance.scene_change(new AddDrawableReq(ball.mesh));
                return;
            }
        }

        /// <summary>
        /// In Calipers mode the tap starts the calipers at the point; in every other mode it is
        /// forwarded to the old-select label.
        /// </summary>
        public void move_thing_3d(LLPointD ll, Vector3d loc_to_remove)
        {
            SelectType mode = TouchSelect.select_mode;
            if (mode == SelectType.Calipers)
            {
                SceneController.calipers.show_starting_at(ll);
                return;
            }

            move_oldselect_3d(ll, loc_to_remove);
        }

        void move_oldselect_3d(LLPointD ll, Vector3d loc_to_remove)
        {
            OvOldLongPress label = SceneController.touch_oldselect;
            if (label == null)
                return;
            // Passes moving_thing so the label can tell an ongoing drag from its end. OnFingerUp
            // clears the flag before its final call, so that call carries false.
            label.touch_move(loc_to_remove, ll, moving_thing);
        }
        #endregion

        #region 3Dmove
        /// <summary>
        /// Clamps to ±π/2. For example, 1.5 + 0.2 = 1.7 is clamped to about 1.5708.
        /// </summary>
        void tilt_apply(double delta)
        {
            m_tilt += delta;
            if (m_tilt < -0.5 * Math.PI)
                m_tilt = -0.5 * Math.PI;
            if (m_tilt > 0.5 * Math.PI)
                m_tilt = 0.5 * Math.PI;
        }
        /// <summary>
        /// Turns a zoom delta into a pinch factor. OnScale takes its square root, so a delta of
        /// 0.21 gives a factor of 1.21 and multiplies height_scale by 1.1.
        /// </summary>
        void zoom_apply(double delta)
        {
            // Simple no-op
            if (delta == 0.0)
                return;
            OnScale((float)(1.0f + delta));
        }

        /// <summary>
        /// Right-multiplies the delta, whereas free rotation and momentum left-multiply.
        /// Normalizing keeps repeated products at unit length.
        /// </summary>
        void rotation_apply(Quaterniond delta)
        {
            m_orientation = (Quaterniond.Multiply(m_orientation, delta));
            m_orientation.Normalize();
        }
        #endregion

        #region FingersMove

        /// <summary>
        /// Stops spin and tilt momentum, but leaves zoom momentum and the 2D velocity in place.
        /// Does nothing if no instance exists yet.
        /// </summary>
        public static void RawTouchHack()
        {
            if (instance == null)
                return;

            instance.m_momentumSpeed = 0.0f;
            instance.m_momentumTilt = 0.0f;

        }
        /// <summary>
        /// Records the start point and orientation snapshot for this drag and zeroes spin momentum;
        /// tilt momentum is not cleared here. With one finger on the old-select element, it toggles
        /// moving_thing, switches to Select mode and moves the element to the touch point.
        /// </summary>
        public void OnFingerDown(Vector2 location, Vector2 absLocation, int fingers)
        {
            m_fingerStart = location;
            m_previousOrientation = m_orientation;
            m_fingerLast = m_fingerStart;

            // Momentum reset
            m_momentumSpeed = 0.0f;

            if (fingers == 1)
            {
                // Possibly moving a pin
                Vector3d loc = intersect_surface(absLocation);
                if (toucher_hit(loc))
                {
                    moving_thing = !moving_thing;
                    TouchSelect.instance.plain_set_mode(SelectType.Select);
                    move_thing_3d(loc_as_ll(loc), loc);
                }
            }
        }

        /// <summary>
        /// Clears scale_changed, so at most one scale autoswitch is reported per three-finger
        /// gesture.
        /// </summary>
        public void ThreeFingerStart(Vector2 location)
        {
            ChartTableController table = SceneController.instance.chartTableController;
            table.threefinger_start();
            scale_changed = false;
        }
        /// <summary>
        /// The vertical delta, as a fraction of max_px, goes to the scale autoswitch until it
        /// reports a switch. The ratio test passes whenever delta.Y is nonzero, since 0/0 gives
        /// NaN, which fails the comparison. The horizontal delta always drives the table fade.
        /// </summary>
        public void ThreeFingerMove(Vector2 old_location, Vector2 location, Vector2 absLocation)
        {
            Vector2 delta = location - old_location;
            ChartTableController table = SceneController.instance.chartTableController;
            if (Math.Abs(delta.Y / delta.X) > 0 && !scale_changed)
            {
                // Tell the autoSwitch handler
                bool ret = ChartTableSelectX.scale_autoswitch_old(delta.Y / SceneController.max_px, false);

                // Don't allow another scale event on this loop
                if (ret && !scale_changed)
                    scale_changed = true;
            }

            table.threefinger_fade_delta(delta.X / SceneController.max_px);
        }
        public void ThreeFingerEnd(Vector2 location)
        {
            ChartTableSelectX.scale_end();
        }

        /// <summary>
        /// In 2D mode the view pans by (pixels / screen_max) × (2 / display_scale). For example,
        /// with screen_max 1000 and display_scale 4, a 100-pixel drag moves 0.05. In spherical mode
        /// a moving_thing drag repositions the element. Otherwise free rotation uses the trackball,
        /// and constrained mode spins about Y by the X delta and tilts by the Y delta with the same
        /// scaling.
        /// </summary>
        public void OnFingerMove(Vector2 old_location, Vector2 location, Vector2 absLocation)
        {
            SceneController.autoHideMenuNow();
            StatusExtra(location.ToString());

            Vector2 delta = location - old_location;

            if (!SceneController.spherical)
            {
                // 2D - simple...
                m_Position2D.X += (float)((delta.X / screen_max) * (2.0 / display_scale));
                m_Position2D.Y += (float)((delta.Y / screen_max) * (2.0 / display_scale));
                m_fingerLast = location;
                SceneController.scene_dirty = true;
                return;
            }

            if (moving_thing)
            {
                Vector3d loc = intersect_surface(absLocation);
                move_thing_3d(loc_as_ll(loc), loc);
                return;
            }

            if (SceneController.free_rotation)
            {
                // vNow is mapped from the drag start and vThen from the current point. The
                // quaternion between them is the whole drag rotation, applied to the finger-down
                // snapshot.
                Vector3 vNow = MapToSphere(m_fingerStart);
                Vector3 vThen = MapToSphere(location);
                Quaterniond delta_q = MathStd.new_Quaterniond(vNow, vThen);

                // Maybe its better to use fingerLast instead of fingerStart?
                this.m_orientation = (delta_q * m_previousOrientation);
                this.m_orientation.Normalize();

                // Remember 3D gesture for mometum purposes
                m_lastTouchDelta = delta_q;
            }
            else
            {
                rotation_apply(Quaterniond.FromAxisAngle(sphere_axis, (delta.X/screen_max) * (2.0 / display_scale)));
                tilt_apply((delta.Y / screen_max) * (2.0 / display_scale));
            }
            LogOrientation();

            viewport_touched();
            m_fingerLast = location;
            SceneController.scene_dirty = true;
        }
        #endregion

        #region FingersUp

        /// <summary>
        /// Converts release velocity with the same pixel scaling as dragging. Free rotation takes
        /// the axis of the last drag delta and a speed of |delta|/100. Constrained mode uses ±Y by
        /// the sign of X, a spin of |X|/50 and a tilt of Y/50, halved later. The new axis blends
        /// the existing momentum axis weighted by its speed.
        /// </summary>
        void start_spherical_momentum(Vector2d velocity)
        {
            Vector2d delta = velocity / screen_max * (2.0 / display_scale);
            Vector3d axis;
            double wtf;

            double spin_speed = 0;
            double tilt_speed = 0;
            if (SceneController.free_rotation)
            {
                m_lastTouchDelta.ToAxisAngle(out axis, out wtf);
                axis.Normalize();
                spin_speed = (float)(delta.Length / 100.0);
            }
            else
            {
                axis = new Vector3d(0.0f, (float)(delta.X < 0 ? -1.0 : 1.0), 0.0f);
                spin_speed = (float)Math.Abs(delta.X / 50.0);
                tilt_speed = (float)(delta.Y / 50.0);
            }

            // When both the old speed and the new spin are zero, the sum has zero length and
            // normalizes to NaN. That case returns without touching momentum.
            Vector3d v = (Vector3d)m_momentumAxis * m_momentumSpeed + (Vector3d)axis * spin_speed;
            v.Normalize();
            if (double.IsNaN(v.X))
                return;
            m_momentumAxis = v;
            // Dividing by cos(0.93·tilt) spins faster at steep tilts. For example, a tilt of 1.0
            // gives cos 0.93 ≈ 0.598, so the speed is multiplied by about 1.67.
            m_momentumSpeed += (float)(spin_speed / Math.Cos(m_tilt * 0.93));

            tilt_speed *= 0.5f;
            m_momentumTilt += tilt_speed;
        }

        /// <summary>
        /// Stores the raw velocity as the fling direction and adds |scaled delta|/100 to the scalar
        /// speed that multiplies it each frame.
        /// </summary>
        void start_2d_momentum(Vector2d velocity)
        {
            Vector2d delta = velocity / screen_max * (2.0 / display_scale);
            double spin_speed = (float)(delta.Length / 100.0);
            m_momentum2D = velocity;
            m_momentumSpeed += spin_speed;
        }

        /// <summary>
        /// Clears spin, tilt and zoom momentum; the 2D velocity vector is left as is, with its
        /// speed now zero.
        /// </summary>
        void reset_momentum()
        {
            m_momentumTilt = 0;
            m_momentumSpeed = 0;
            m_momentumZoom = 0;
        }
        /// <summary>
        /// Ending a drag of a moved element clears the flag, makes one final move and starts no
        /// momentum. Otherwise it starts spherical or 2D momentum, then applies viewport limits,
        /// which cancel momentum if the view is zoomed out past scale_target.
        /// </summary>
        public void OnFingerUp(Vector2 location, Vector2d velocity, Vector2 absLocation)
        {
            if (moving_thing == true)
            {
                moving_thing = false;
                Vector3d loc = intersect_surface(absLocation);
                move_thing_3d(loc_as_ll(loc), loc);
                return;
            }

            if (SceneController.spherical)
            {
                start_spherical_momentum(velocity);
            }
            else
            {
                start_2d_momentum(velocity);
            }
            apply_viewport_limits();

        }
        #endregion

        #region Momentum

        /// <summary>
        /// Called per frame. The viewport animation takes priority over the intro, and the intro
        /// over momentum decay. Without zoom momentum, spin and tilt shrink by 0.93 each call and
        /// are zeroed below 0.004 / display_scale. For example, a speed of 0.01 at display_scale 1
        /// falls below the cutoff after 13 calls (0.01 × 0.93¹³ ≈ 0.0039).
        /// </summary>
        public void momentum_event()
        {
            if (viewport_ani)
            {
                run_viewport_ani();
                // Passes false, so only spin momentum is applied. The intro sets m_tilt directly,
                // and zoom comes through height_scale.
                apply_world_ani(false);
            }
            else if (intro_ani)
            {
                run_intro();
                apply_world_ani(false);
                if (!status_shown)
                {
                    status_shown = true;

                    if (SceneController.check_charts)
                    {
                        ExtraUI.instance.show_status(1.0f);
                        Charting.CheckOnline();
                    }
                }
            }
            else
            {
                if (m_momentumSpeed == 0 && m_momentumTilt == 0 && m_momentumZoom == 0)
                    return;

                // With zoom momentum, spin and tilt are scaled by 0.91 × zoom each frame, so they
                // die with the zoom. All three are cleared once the zoom, measured before this
                // frame's decay, is under 0.01 / display_scale.
                double Z = Math.Abs(m_momentumZoom);
                if (Z > 0.0)
                {
                    m_momentumZoom *= 0.9100000262260437f;
                    if (Z < 0.009999999776482582 / display_scale)
                    {
                        m_momentumZoom = 0.0;
                        m_momentumTilt = 0.0;
                        m_momentumSpeed = 0.0;
                    }
                    m_momentumSpeed *= (0.9100000262260437f * m_momentumZoom);
                    m_momentumTilt *= (0.9100000262260437f * m_momentumZoom);
                }
                else
                {
                    m_momentumSpeed *= 0.9300000071525574f;
                    if (m_momentumSpeed < 0.004000000189989805 / display_scale)
                    {
                        m_momentumSpeed = 0.0f;
                    }
                    m_momentumTilt *= 0.9300000071525574f;
                    if (Math.Abs(m_momentumTilt) < 0.004000000189989805 / display_scale)
                    {
                        m_momentumTilt = 0.0f;
                    }
                }

                if (m_momentumSpeed == 0 && m_momentumTilt == 0 && m_momentumZoom == 0)
                    return;

                // Reached only while some momentum remains. It marks the viewport as touched and
                // applies spin, tilt and zoom.
                viewport_touched();
                apply_world_ani(true);
                StatusExtra("");
            }
        }

        /// <summary>
        /// In spherical mode it left-multiplies a rotation of m_momentumSpeed radians about
        /// m_momentumAxis, and adds tilt and zoom when tz_momentum is set. In 2D it steps the
        /// position along the stored velocity, scaled by speed over max_px.
        /// </summary>
        private void apply_world_ani(bool tz_momentum)
        {

            if (SceneController.spherical)
            {
                m_orientation = Quaterniond.Multiply(Quaterniond.FromAxisAngle(m_momentumAxis, m_momentumSpeed), m_orientation);
                m_orientation.Normalize();
                if (tz_momentum)
                {
                    tilt_apply(m_momentumTilt);
                    zoom_apply(m_momentumZoom);
                }
            }
            else
            {
                m_Position2D += (m_momentum2D * m_momentumSpeed) / (double)(SceneController.max_px);
            }
            SceneController.scene_dirty = true;
        }

        public void rubber_banding()
        {
        }
        #endregion

        #region TrackballStuff

        /// <summary>
        /// Maps a touch point to a trackball vector. It offsets the point from the centre, flips Y,
        /// clamps points outside to a circle of radius−1, lifts them to z = √(r²−|p|²) and divides
        /// by r. For example, with r = 100 and the point (60, 80), |p| = 100 &gt; 99, which clamps
        /// to (59.4, 79.2) with z ≈ 14.1 and returns (0.594, 0.792, 0.141).
        /// </summary>
        private Vector3 MapToSphere(Vector2 touchpoint)
        {
            Vector2 p = touchpoint - m_centerPoint2;

            // Flip the y-axis because pixel coords increase toward the bottom.
            p.Y = -p.Y;

            // The rest is explained in Listing 3.1 of An Introduction to the Quaternion.
            float radius = m_trackballRadius;
            float safeRadius = radius - 1;
            if (p.Length > safeRadius)
            {
                float theta = (float)Math.Atan2(p.Y, p.X);
                p.X = (float)(safeRadius * Math.Cos(theta));
                p.Y = (float)(safeRadius * Math.Sin(theta));

                last_outside_sphere = true;

            }
            else
            {
                last_outside_sphere = false;
            }

            // When zoomed in, the radius grows after clamping, so x and y shrink relative to z and
            // the same finger travel rotates the globe less.
            if (display_scale > 1.0)
            {
                radius *= (float)display_scale;
            }
            float z = (float)(Math.Sqrt(radius * radius - p.LengthSquared));
            Vector3 mapped = new Vector3(p.X, p.Y, z);
            return Vector3.Divide(mapped, radius);
        }
        #endregion

        /// <summary>
        /// display_scale is height_scale squared, eye_height is 2 × WORLD_SPAN / height_scale, and
        /// navigation_scale is inversely proportional to display_scale. For example, height_scale 2
        /// gives display_scale 4, eye_height WORLD_SPAN and navigation_scale 1.12e7.
        /// </summary>
        private void scale_recalc()
        {
            display_scale = (height_scale) * (height_scale);
            eye_height = 2.0f / height_scale * SceneController.WORLD_SPAN;
            navigation_scale = 8.96e+07 / display_scale / 2.0;
        }

        /// <summary>
        /// The square root of the pinch factor multiplies height_scale, so display_scale changes by
        /// the pinch factor itself; a factor of 4 doubles height_scale. With limits on and the
        /// result below scale_target, the step is damped. For example, with h = 10 and dscale 0.81,
        /// h_delta is 0.9 and hs is 9, so perc ≈ 0.186 and hs ≈ 9.81. The result is then clamped to
        /// [0.4, 300].
        /// </summary>
        public void OnScale(float dscale)
        {
            float h_delta = (float)Math.Sqrt(dscale);
            double hs = this.height_scale * h_delta;

            // Apply viewport limits mid-gesture?  Seems to work out ok around hand jitter...
            if (need_limits() && hs < scale_target)
            {
                double mult = hs / scale_target;
                double perc = mult * 0.4f;
                hs = (float)(height_scale * ((h_delta - 1f) * perc + 1.0));
            }

            float mhs = max_scale;
            if (hs > max_scale)
                hs = max_scale;

            if (hs < min_scale)
                hs = min_scale;

            height_scale = hs;
    
            if (SceneController.log_gestures)
            {
                OBLADOR.Log.imsg("SCALE = {0}", height_scale);
            }

            scale_propagate(true);

            if (SceneController.log_scalecalc)
            {
                OBLADOR.Log.imsg("*** height_scale={0} scale_target={1} chart_scale={2} display_scale={3} navigation_scale={4}", height_scale, scale_target, Charting.chart_scale(), display_scale, navigation_scale);
            }
        }

        /// <summary>
        /// At pinch end, the view snaps up to the limit floor if the pinch left it below.
        /// </summary>
        public void OnScaleComplete()
        {
            apply_viewport_limits();
        }

        public bool need_limits()
        {
            if (SceneController.viewportLimits == false)
                return false;

            return true;
        }

        /// <summary>
        /// Raises height_scale to scale_target, recomputes and notifies listeners, and cancels
        /// momentum so a fling cannot carry the view back out.
        /// </summary>
        public void apply_viewport_limits()
        {
            if (need_limits() == false)
                return;

            if (height_scale < scale_target)
            {
                height_scale = scale_target;
                scale_propagate(false);
                reset_momentum();
            }
        }

        /// <summary>
        /// Multiplies by display_scale and 4.5. For example, display_scale 4 and scale 0.1 give
        /// 1.8.
        /// </summary>
        public static float to_screenprop(double scale)
        {
            return (float)(instance.display_scale * 4.5 * scale);
        }

        /// <summary>
        /// Rotates the orientation by +90° about Y, reads its angle in degrees, sets the sign from
        /// the axis Y, wraps it to 0–360 and maps it to 0–4. Tilt over π/2 gives −1..1. X is stored
        /// negated, so an angle of 90° with a negative axis Y gives a position X of −1.
        /// </summary>
        public void Convert3Dto2D()
        {
            Quaterniond q = this.m_orientation * Quaterniond.FromAxisAngle(new Vector3d(0, 1, 0), (Math.PI / 2.0));
            Vector3d axis;
            double angle;
            q.ToAxisAngle(out axis, out angle);

            float x = (MathStd.todegrees((float)angle));
            if (axis.Y > 0)
                x *= -1;
            if (x<0)
                x += 360;
            x = ((x / 360.0f) * 4f);

            float y = (float)(m_tilt / (0.5f * Math.PI));


            m_Position2D = new Vector2d(-x, 0 + y);

            OBLADOR.Log.imsg("*** x=" + x.ToString() + " axis=" + axis.ToString() + " angle=" + angle.ToString() +
                 " tilt=" + m_tilt.ToString());
        }

        /// <summary>
        /// Inverts Convert3Dto2D. Tilt is Y·π/2, and −X/4·360 is clamped to 0–360 degrees, rotated
        /// about −Y, then composed with −90° about Y. For example, X = −1 gives 90°.
        /// </summary>
        public void Convert2Dto3D()
        {
            m_tilt = (float)(m_Position2D.Y * (0.5f * Math.PI));

            double x = -(m_Position2D.X / 4.0) * 360f;
            if (x < 0)
                x = 0;
            if (x > 360)
                x = 360;

            Quaterniond q = Quaterniond.FromAxisAngle(new Vector3d(0, -1, 0), MathStd.toradians(x));
            m_orientation = q * Quaterniond.FromAxisAngle(new Vector3d(0, 1, 0), (float)(-1f / 2.0f * Math.PI));
        }
        public void LogOrientation()
        {
            Quaterniond q = this.m_orientation * Quaterniond.FromAxisAngle(new Vector3d(0, 1, 0), (Math.PI / 2.0));
            Vector3d axis;
            double angle;
            q.ToAxisAngle(out axis, out angle);

            double x = (MathStd.todegrees(angle));
            if (axis.Y > 0)
                x *= -1.0;
            if (x < 0)
                x += 360.0;
            x = ((x / 360.0f) * 4f) * SceneController.max_px;
        }
        /// <summary>
        /// Resets the orientation to identity, leaving tilt and scale unchanged.
        /// </summary>
        public void re_constrain()
        {
            m_orientation = Quaterniond.FromAxisAngle(new Vector3d(0.0, 1.0, 0.0), 0.0);
        }

        // "scr_pos" here is placing 2D entities into an orthogonal frame / projection matrix for rendering
        public Vector2 soft_project(Vector3d xyzPoint)
        {
            // Size of backing store
            Vector2 screen_size = SceneController.ScreenSize();

            // Later matrix projection
            Vector4d abs_point = new Vector4d(xyzPoint, 1.0);

            // Model-view times projection, so in OpenTK's row-vector convention the model-view is
            // applied first.
            Matrix4d combined = GLRenderer.worldModelViewMatrix * GLRenderer.worldProjectionMatrix;
            Vector4d v = Vector4d.Transform(abs_point, combined);
            // Perspective divide to normalized device coordinates.
            v.X /= v.W;
            v.Y /= v.W;
            v.Z /= v.W;
            // Maps NDC −1..1 to backing-store pixels, flipping Y so that +1 is the top edge. For
            // example, v.X = 0 lands at half the width.
            Vector2d pckd_pos = new Vector2d(((v.X + 1.0) / 2.0) * screen_size.X, ((-v.Y + 1.0) / 2.0) * screen_size.Y);
            return new Vector2((float)pckd_pos.X, (float)pckd_pos.Y);
        }

        // Screen position floats (0-1.0?)
        public Vector3d unproject(Vector2 touch, float Z)
        {
            // Inverts the same matrix as soft_project. Touch pixels over the render buffer size
            // become NDC, and a depth of 0..1 becomes −1..1 before the inverse transform and the
            // divide by W.
            Vector4d position;

            // Notes:
            // Sizes between awind GLRenderer.screen_size and SceneController.ScreenSize() are totally different
            Vector2 x = GLRenderer.buffer_size;
            Vector2 screen = SceneController.ScreenSize();

            // Make position 
            position.X = 2.0f * (touch.X) / x.X - 1f;
            position.Y = -(2.0f * (touch.Y) / x.Y - 1f);

            position.Z = 2.0f * (Z) - 1f;
            position.W = 1.0f;

            Matrix4d tm = GLRenderer.worldModelViewMatrix * GLRenderer.worldProjectionMatrix;
            tm.Invert();
            position = Vector4d.Transform(position, tm);

            if (position.W > float.Epsilon || position.W < float.Epsilon)
            {
                position.X /= position.W;
                position.Y /= position.W;
                position.Z /= position.W;
            }

            return new Vector3d(position.X, position.Y, position.Z);
        }

        /// <summary>
        /// Intersects the touch ray with a sphere of radius WORLD_SPAN at the origin. The ray runs
        /// from the near-plane point toward the far-plane point. A sphere centre behind the ray, or
        /// a ray passing farther than the radius from the centre, returns the zero vector, which
        /// callers receive like any point.
        /// </summary>
        public Vector3d intersect_surface(Vector2 location)
        {
            // Convert touch point on plane at "near" and to along "far" gives "constructivist position" along vector from cam toward the sphere...
            Vector3d sw_near = unproject(location, 0.0f);
            Vector3d sw_far = unproject(location, 1.0f);

            // Set up our vector along which to find "interactive position"
            Vector3d constructionPos = sw_near;
            Vector3d constructionVec = sw_far - sw_near;
            constructionVec.Normalize();

            // Form testing clembo
            Vector3d spherePos = new Vector3d();
            float spoink = (1.0f * SceneController.WORLD_SPAN);

            Vector3d v1 = spherePos - constructionPos;


            // Sphere is behind us...
            if (Vector3d.Dot(v1, constructionVec) < 0.0f)
            {
                OBLADOR.Log.imsg("Sphere center BEHIND us!!");
                return new Vector3d();
            }

            // v2 is the point on the ray closest to the centre. byp is its distance from the
            // centre, and byp2 its distance along the ray.
            Vector3d v2 = constructionPos + ((Vector3d.Dot(constructionVec, v1) / constructionVec.Length) * constructionVec);
            double byp = (v2 - spherePos).Length;
            double byp2 = (v2 - constructionPos).Length;
            if (byp > spoink)
                return new Vector3d(); // No intersection

            double x = byp * byp;
            double y = spoink * spoink;
            double ang = Math.Sqrt(y - x);
            float it_disp;

            // From outside the sphere, the near hit is byp2 − half-chord; from inside, the far hit
            // byp2 + half-chord. For example, with r = 1 and a camera 3 away aimed at the centre,
            // the hit is at distance 2.
            if (v1.Length > spoink)
                it_disp = (float)(byp2 - ang);
            else
                it_disp = (float)(byp2 + ang);

            Vector3d yak = constructionPos + (constructionVec * (double)it_disp);

            Vector3d result = new Vector3d(yak.X, yak.Y, yak.Z);
            return result;
        }
        #region State Persistence
        /// <summary>
        /// Hands the background a snapshot with the 2D X negated. Move listeners are notified only
        /// when orientation or tilt differ from the last notified values, so calling this without
        /// motion notifies no one. Scale changes do not trigger it.
        /// </summary>
        public void record_orientation()
        {
            Vector2d pos2d = new Vector2d(-m_Position2D.X, m_Position2D.Y);
            Orientation ori = new Orientation(SceneController.spherical, m_orientation, m_tilt, pos2d, display_scale, eye_height);
            Background.record_orientation(ori);

            if (m_orientation != orientation_last || m_tilt != tilt_last)
            {
                move_propagate();
                orientation_last = m_orientation;
                tilt_last = m_tilt;
            }
        }

        /// <summary>
        /// Latitude becomes tilt, and longitude a spin of (90 − lon)° about Y. For example, lat 45
        /// gives a tilt of about 0.785 and lon 0 gives 90°. Unlike reinit_location, this also sets
        /// zoom and propagates.
        /// </summary>
        public void reinit(float scale, LLPointD location)
        {
            height_scale = scale;

            m_tilt = (float)(location.lat * kDEG2RAD);
            m_orientation = Quaterniond.FromAxisAngle(new Vector3d(0.0f, 1.0f, 0.0f), (-location.lon + 90) * kDEG2RAD);

            scale_propagate(false);
        }

        public void reinit_location(LLPointD location)
        {
            m_tilt = (float)(location.lat * kDEG2RAD);
            m_orientation = Quaterniond.FromAxisAngle(new Vector3d(0.0f, 1.0f, 0.0f), (-location.lon + 90) * kDEG2RAD);
        }

        public void reinit_scale(float scale)
        {
            height_scale = scale;
            scale_propagate(false);
        }

        #endregion

        #region Scale & move propagation
        public static void listen_scale(MView mv)
        {
            scale_listeners.Add(mv);
        }
        public static void unlisten_scale(MView mv)
        {
            scale_listeners.Remove(mv);
        }

        public static void listen_move(MView mv)
        {
            move_listeners.Add(mv);
        }
        public static void unlisten_move(MView mv)
        {
            move_listeners.Remove(mv);
        }

        /// <summary>
        /// Recomputes derived scales before notifying, so listeners read current values. A listener
        /// that calls listen_scale or unlisten_scale during notification makes the foreach throw,
        /// because List&lt;T&gt; enumeration rejects modification.
        /// </summary>
        public void scale_propagate(bool pinched)
        {

            scale_recalc();

            foreach (MView v in scale_listeners)
            {
                v.scale_changed(pinched);
            }
        }

        public void move_propagate()
        {
            foreach (MView v in move_listeners)
            {
                v.move_changed();
            }
        }
        #endregion

        #region Main
        public static LLPointD calc_llpoint(ivec2 location)
        {
            LLPointD ret = calc_llpoint(new Vector2((float)location.x, (float)location.y));
            return ret;
        }
        /// <summary>
        /// A NaN in either component makes the whole result NaN, so callers need to check only one
        /// field.
        /// </summary>
        public static LLPointD calc_llpoint(Vector2 location)
        {
            Vector3d loc = instance.intersect_surface(location);

            LLPointD ll = instance.loc_as_ll(loc);
            if (Double.IsNaN(ll.lat) || Double.IsNaN(ll.lon))
                return new LLPointD(Double.NaN, Double.NaN);

            return ll;
        }

        /// <summary>
        /// On the first call it creates the animation state, with zero tilt, a slow negative spin
        /// and the current zoom, then starts the tilt loop. Every call copies the animated tilt
        /// into m_tilt and m_momentumTilt, the rotation into spin speed, and the zoom into
        /// height_scale with propagation. It returns true in every case.
        /// </summary>
        private bool run_intro()
        {
            if (world_ani == null)
            {
                world_ani = new WorldAni();
                world_ani.tilt = 0;
                world_ani.rotation = -0.008f;
                world_ani.zoom = (float)height_scale;
                world_ani.zoom_orig = (float)height_scale;

                run_tilt();
            }

            m_momentumTilt = (float)world_ani.tilt;
            m_tilt = world_ani.tilt;

            m_momentumSpeed = (float)world_ani.rotation;

            height_scale = (float)world_ani.zoom;
            scale_propagate(true);

            return true;
        }

        #region Intro Animation

        /// <summary>
        /// Clears the intro flag and all momentum. world_ani and its running animations are kept.
        /// </summary>
        public void intro_stop()
        {
            TouchMove.instance.intro_ani = false;

            m_momentumTilt = 0.0f;
            m_momentumSpeed = 0.0f;
            m_momentumZoom = 0.0f;
        }

        /// <summary>
        /// Alternates tilt between 0.3 and −0.3 over 15 seconds per leg. Each completion callback
        /// starts the next leg, so the loop runs until the key is removed elsewhere.
        /// </summary>
        void run_tilt()
        {
            world_ani.pop_removeAnimationForKey("world_tilt");
            ani_tilt(world_ani, 0.3f, "world_tilt", 15.0f,
                new Action(() =>
                {
                    world_ani.pop_removeAnimationForKey("world_tilt");
                    ani_tilt(world_ani, -0.3f, "world_tilt", 15.0f,
                        new Action(() =>
                        {
                            run_tilt();
                        }));
                }));
        }

        /// <summary>
        /// Reuses a running animation for the key, starting from its current value; otherwise it
        /// creates an ease-in-out animation on "worldTilt" that is kept after completion. The
        /// callback is attached only when cb is non-null.
        /// </summary>
        public static void ani_tilt(WorldAni obj, float val, string key, float duration, Action cb)
        {
            POPBasicAnimation active_basic = obj.pop_animationForKey(key) as POPBasicAnimation;
            if (active_basic == null)
            {
                active_basic = POPBasicAnimation.animationWithPropertyNamed("worldTilt");
                active_basic.timingFunction = new POPTimingFunction(POPTimingType.EaseInEaseOut);
                active_basic.removedOnCompletion = false;
            }
            else
            {
                active_basic.fromValue = active_basic.currentValue;
            }

            active_basic.duration = duration;
            active_basic.toValue = new POPValue(val);
            if (cb != null)
                active_basic.Delegate = new AniDoneDelegate(cb);
            obj.pop_addAnimation(active_basic, key);
        }

        /// <summary>
        /// Alternates zoom between 1.33 and 1.15 times zoom_orig, with 20-second legs, looping like
        /// run_tilt.
        /// </summary>
        void run_zoom()
        {
            world_ani.pop_removeAnimationForKey("world_zoom");
            ani_zoom(world_ani, (float)(world_ani.zoom_orig * 1.33), "world_zoom", 20.0f,
                new System.Action(() =>
                {
                    world_ani.pop_removeAnimationForKey("world_zoom");
                    ani_zoom(world_ani, (float)(world_ani.zoom_orig * 1.15), "world_zoom", 20.0f,
                        new System.Action(() =>
                        {
                            run_zoom();
                        }));
                }));
        }

        /// <summary>
        /// Same as ani_tilt, but drives the "worldZoom" property.
        /// </summary>
        public static void ani_zoom(WorldAni obj, float val, string key, float duration, Action cb)
        {
            POPBasicAnimation active_basic = obj.pop_animationForKey(key) as POPBasicAnimation;
            if (active_basic == null)
            {
                active_basic = POPBasicAnimation.animationWithPropertyNamed("worldZoom");
                active_basic.timingFunction = new POPTimingFunction(POPTimingType.EaseInEaseOut);
                active_basic.removedOnCompletion = false;
            }
            else
            {
                active_basic.fromValue = active_basic.currentValue;
            }

            active_basic.duration = duration;
            active_basic.toValue = new POPValue(val);
            if (cb != null)
                active_basic.Delegate = new AniDoneDelegate(cb);
            obj.pop_addAnimation(active_basic, key);
        }

        /// <summary>
        /// Stops the intro on user interaction. It needs the static instance to exist.
        /// </summary>
        public static void touched()
        {
            if (TouchMove.instance.intro_ani)
            {
                TouchMove.instance.intro_stop();
            }
        }
        #endregion

        #region XB8 part
        public void viewport_touched()
        {
            viewport_dirty = true;
            viewport_timestamp = DateTime.Now;
        }

        public delegate void LogExtraDelegate(string txt);
        /// <summary>
        /// Optional status sink. StatusExtra does nothing while it is null.
        /// </summary>
        public static LogExtraDelegate cb_log_extra = null;
        private static void StatusExtra(string txt)
        {
            if (cb_log_extra == null)
                return;
            cb_log_extra(txt);
        }

        /// <summary>
        /// True when more than sec seconds have passed since the last viewport_touched. Before any
        /// touch the timestamp holds the DateTime default, so this is true.
        /// </summary>
        public bool viewport_idle_for(int sec)
        {
            bool ret = viewport_timestamp.AddSeconds(sec) < DateTime.Now;
            return ret;
        }
        #endregion

        #region Animating zoom in/out

        /// <summary>
        /// Replaces world_ani, dropping the intro's animation object, and zooms to wanted_zoom over
        /// half a second. momentum_event copies the animated zoom each frame until the completion
        /// callback clears viewport_ani.
        /// </summary>
        public void viewport_ani_scale(float wanted_zoom)
        {
            world_ani = new WorldAni();
            world_ani.tilt = (float)m_tilt;
            world_ani.rotation = 0;
            world_ani.zoom = (float)height_scale;
            world_ani.zoom_orig = (float)height_scale;

            viewport_ani = true;

            world_ani.pop_removeAnimationForKey("world_zoom");
            ani_zoom(world_ani, wanted_zoom, "world_zoom", 0.5f,
                new Action(() =>
                {
                    world_ani.pop_removeAnimationForKey("world_zoom");
                    viewport_ani = false;
                }));
        }

        /// <summary>
        /// Copies the animated zoom into height_scale and propagates. Returns true even when there
        /// is no animation state.
        /// </summary>
        private bool run_viewport_ani()
        {
            if (world_ani == null)
                return true;


            height_scale = world_ani.zoom;
            scale_propagate(true);

            return true;
        }

        // HACK :-(
        public static void set_viewport_ll(LLPointD ll)
        {
            // Moves to the location without propagation. Only a height_scale under 30 is raised to
            // 60 and propagated, so at higher zooms listeners are not told about the move here.
            instance.reinit_location(ll);

            if (instance.height_scale < 30)
            {
                instance.reinit_scale(60f);
            }
            System.Console.WriteLine("****** SCALE {0}",instance.height_scale);
        }
        #endregion

        #endregion

    }
}
