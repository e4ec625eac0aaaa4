/*
 * Keeps a list of map marks, draws them as icon and text sprites, and lets the user select, drag
 * and create them by touch. MarksModel loads the list from a JSON file in the app's Library folder
 * when it is built and writes it back only when state_persist is called. process_fleet merges
 * marks handed over through the static fleet_update list, matching them by id. MarksView reads the
 * same live list through its controller to build an MMesh, or an MAtlas when version is 2, and
 * adds it to the Background scene. HitObject remembers the mark nearest a touch, and that stored
 * mark is what ObjectEnable selects and what the pan gesture moves.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using OpenTK;
using System.IO;
using CoreGraphics;


namespace LordaRel.IOSLib
{
    //=================================================================================
    // Location Mark Info
    //=================================================================================
    public class MarkInfo
    {
        public long timestamp;                  // UTC seconds
        public string id; // for type 4 (fleet)
        public int type;  // 0 = normal, 1 = rig, 2 removed, 4 fleet
        public LLPointD location;
        public int icon; // icon type id
        public int color; // text color index
        public string text; // first line of potential two line mark
        public string comment; // optional second line 
        public string data; // arbitrary data to be saved

        /// <summary>
        /// These runtime-only rendering fields are not written to the JSON file, so after a reload
        /// they start at their defaults.
        /// </summary>
        [JsonIgnore]
        public bool atlas_done = false;
        [JsonIgnore]
        public bool update_location = false;
        [JsonIgnore]
        public MAtlasEntry icon_spec;
        [JsonIgnore]
        public MAtlasEntry text_spec;
    }
    //=================================================================================
    // Location Model
    //=================================================================================
    public class MarksModel
    {
        public MarksModel()
        {
            // When the file is missing or cannot be read, the model keeps its empty list.
            state_recover();
        }
        public MarkInfo add_mark(LLPointD loc, string text)
        {
            // A new mark has type 0 and a null id, and is stamped with the current time. It
            // reaches the file only on the next state_persist.
            MarkInfo mark = new MarkInfo();
            mark.text = text;
            mark.location = loc;
            mark.timestamp = FenneRo.clib.time();
            marks.Add(mark);
            return mark;
        }
        public void remove_mark(MarkInfo mark)
        {
            marks.Remove(mark);
        }
        public void update_location(MarkInfo mark, LLPointD ll)
        {
            mark.location = ll;
            // Moving a mark restamps it, which restarts both the 48-hour lock and the age shown in
            // its label.
            mark.update_location = true;
            mark.timestamp = FenneRo.clib.time(); ;
        }
        public void update_text(MarkInfo mark, string txt)
        {
            mark.text = txt;
            mark.timestamp = FenneRo.clib.time(); ;
       }
        public List<MarkInfo> fetch_marks_list()
        {
            // Returns the live list rather than a copy, so the view and controller see every add
            // and remove at once.
            return marks;
        }

        //====================================================================
        // INTERNAL STATE
        //====================================================================
        private List<MarkInfo> marks = new List<MarkInfo>();
        private string filename;


        //-------------------------------------------------------------------
        private string state_file()
        {
            return MainSpace.App.data_path + "/Library/marks.json";
        }
        private void state_recover()
        {
            // A missing file is the normal first-run case and leaves the list empty.
            if (!File.Exists(state_file()))
            {
                return;
            }
            try
            {
                string txt = File.ReadAllText(state_file());
                OBLADOR.Log.imsg("Marks: {0}", txt);
                // A file holding JSON null makes the loop below throw, and the catch logs that and
                // keeps the old empty list.
                List<MarkInfo> recovered_marks = JsonConvert.DeserializeObject<List<MarkInfo>>(txt);

                // Non-fleet marks up to 48 hrs old become special, older ones normal
                foreach (MarkInfo m in recovered_marks)
                {
                    // secs is 43200, so 4 * secs is 172800 seconds, or 48 hours. Fleet marks (type
                    // 4 and above) keep their type. Every other mark, including a removed type 2,
                    // becomes 1 when 48 hours old or younger and 0 otherwise. Example: a mark 30
                    // hours old becomes type 1.
                    int secs = 1440 * 30;
                    if (m.type >= 4) continue;
                    if (FenneRo.clib.time() - m.timestamp <= 4 * secs) 
                    {
                        m.type = 1;
                    }
                    else
                    {
                        m.type = 0;
                    }
                }
                // The loaded list replaces the current one only after the whole loop succeeds.
                marks = recovered_marks;

                OBLADOR.Log.imsg("Recover succeeded ({0})", state_file());
            }
            catch (Exception e)
            {
                OBLADOR.Log.imsg("Recover failed {0} ({1})", e.ToString(), state_file());
            }
        }
        public void state_persist()
        {
            try
            {
                string txt = JsonConvert.SerializeObject(marks);
                // Puts a newline before each object that opens with "timestamp", so each mark
                // starts its own line in the file. The output stays valid JSON because whitespace
                // between array elements is allowed.
                txt = txt.Replace("{\"timestamp\"", "\n{\"timestamp\"");
                FenneRo.clib.string_to_file(txt, state_file());
                OBLADOR.Log.imsg("Persist succeeded ({0})", state_file());
            }
            catch (Exception e)
            {
                OBLADOR.Log.imsg("Persist failed {0} ({1})", e.ToString(), state_file());
            }
        }


        //################################################################
        // SERVER API
        // server -> client
        //################################################################
        //-------------------------------------------------------------------
        // Return true if this is an old mark
        //-------------------------------------------------------------------
        public static bool is_location_locked(MarkInfo mark)
        {
            bool locked = false;
            // 60 * 60 * 48 = 172800 seconds. Fleet marks are stamped ten days back in
            // process_fleet, so they always count as locked.
            if (FenneRo.clib.time() - mark.timestamp > 60 * 60 * 48)
            {
                locked = true;
            }
            return locked;
        }

        /************** SERVER CLASS API *********************/
        // Used to communicate locations from the server...
        public static List<MarkInfo> fleet_update = null;

        //-------------------------------------------------------------------
        // Integrate updates from fleet_update
        //-------------------------------------------------------------------
        public void process_fleet()
        {
            if (fleet_update == null) return;

            // An incoming mark whose id is not yet in the list is added through add_mark. Either
            // way, its location and text are overwritten and its type set to 4.
            foreach (MarkInfo mark in fleet_update)
            {
                MarkInfo m = mark_byid(mark.id);
                if (m == null)
                {
                    m = add_mark(mark.location, mark.text);
                    m.id = mark.id;
                }
                // Back-dated by 10 * 86400 seconds (ten days), which puts fleet marks past the
                // 48-hour lock.
                m.timestamp = FenneRo.clib.time() - (10 * 86400);
                m.location = mark.location;
                m.text = mark.text;
                m.type = 4;
            }

            fleet_update = null;
        }
        //-------------------------------------------------------------------
        public MarkInfo mark_byid(string id)
        {
            foreach (MarkInfo e in marks)
            {
                // Compares with string equality, so a null id matches the first mark whose id is
                // also null, which includes any mark made by add_mark.
                if(e.id == id) return e;
            }
            return null;
        }


    }
    //===================================================================
    // Drilling Marks View
    //
    // Custom view for an client managed collection of GLMeshes
    //===================================================================
    public class MarksView : MView
    {
        //############################################################################
        // INTERNAL DATA
        //############################################################################
        // Scene navigation
        private Background bg;
        private MarksController controller;

        // Client layers
        public MMesh mmesh;
        public MAtlas matlas;

        // Gestures
        private MarkInfo mark_hit;
        MTapGesture         g1;
        MPanGesture         g2;
        MLongTapGesture     g3;
        /// <summary>
        /// Set by the long tap so that the tap ending afterwards does not reset select mode.
        /// </summary>
        private bool ignore_single = false;

        //-------------------------------------------------------------------
        // Constructor: this turns on touch handling on the main view
        //-------------------------------------------------------------------
        public MarksView(Background bg, MarksController controller)
            : base()
        {
            this.bg = bg;
            this.controller = controller;
            UserInteractionEnabled = true;
            ObjectInteractionEnabled = true;
            dbg_flag = true;

            gestures_init();
            TouchMove.listen_scale(this);
            TouchMove.listen_move(this);
        }
        //-------------------------------------------------------------------
        public override MView HitObject(CoreGraphics.CGPoint pt2D, LLPointD ptLL, double timestamp)
        {
            // The touched lat/lon point is turned into globe coordinates so it can be compared
            // with each mark's location in HitTest.
            MarkInfo mark = HitTest(Meshing.ll_to_xyz(ptLL));
            if (mark == null) return null;
            mark_hit = mark;
            return this;
        }
        //-------------------------------------------------------------------
        // User enable object we hit earlier (could be LONG TAP!!)
        //-------------------------------------------------------------------
        public override void ObjectEnable()
        {
            controller.mark_selected(mark_hit);
        }

        //-------------------------------------------------------------------
        // Gestures: activate, tap, pan, pinch, etc
        //-------------------------------------------------------------------
        public void gestures_init()
        {
            g1 = new MTapGesture(g =>
            {
                switch (g.State)
                {
                    case MGestureState.Began:
                        // Began clears ignore_single, so only a long tap that fires during this
                        // tap blocks the reset when it ends.
                        g.wanted = true;
                        ignore_single = false;
                        break;
                    case MGestureState.Ended:
                        if (g.wanted == false) break;
                        if (ignore_single == true) break;
                        TouchSelect.instance.select_mode_reset();
                        break;
                }
            });
            AddGestureRecognizer(g1);

            g2 = new MPanGesture(g =>
            {
                switch (g.State)
                {
                    case MGestureState.Began:
                        // A pan is taken only when the controller already has a selected mark. The
                        // position sent is for mark_hit, the mark from the last hit test.
                        g.wanted = (controller.selected_mark == null) ? false : true;
                        break;
                    case MGestureState.Changed:
                        if (g.wanted == false) break;
                        controller.touch_mark_move(mark_hit, Coord.View2D_to_LL(g.cur_point));
                        break;
                }
            });
            AddGestureRecognizer(g2);

            g3 = new MLongTapGesture(g =>
            {
                // Does nothing while a pan is moving. Otherwise the start point is scaled by
                // ScreenScale to pixels, cast onto the globe surface and stored as the selection
                // before the mark menu opens.
                if (g2.State == MGestureState.Changed) return; // Ignore moves
                ignore_single = true;
                CGPoint CG0 = new CGPoint(g.start_point.X, g.start_point.Y);
                Vector2 v0 = new Vector2((float)CG0.X, (float)CG0.Y) * SceneController.ScreenScale;
                OpenTK.Vector3d V0 = TouchMove.instance.intersect_surface(v0);
                TouchSelect.instance.select_store_location(v0, V0);
                ExtraUI.instance.show_mark_menu();
            });

            AddGestureRecognizer(g3);
        }

        //-------------------------------------------------------------------
        // HIT TEST
        //-------------------------------------------------------------------
        public MarkInfo HitTest(Vector3d loc)
        {

            // Find closest mark within tolerance
            MarkInfo m0 = null;
            double min_dist = Double.MaxValue;

            List<MarkInfo> marks = controller.model.fetch_marks_list();
            foreach (MarkInfo mark in marks)
            {
                // Distance in globe units is multiplied by display_scale before the 0.1 cutoff, so
                // the reach on the globe shrinks as display_scale grows. Example: at display_scale
                // 2, marks within 0.05 units qualify.
                double distance = (loc - Meshing.ll_to_xyz(mark.location)).Length * TouchMove.instance.display_scale;
                if (distance > 0.1) continue;
                // Equal distances are not skipped, so among marks tied for nearest the later one
                // in the list wins.
                if (distance > min_dist) continue;

                min_dist = distance;
                m0 = mark;
            }
            return m0;
        }

        //-------------------------------------------------------------------
        // Init mesh
        //-------------------------------------------------------------------
        private static int version = 1;
        public void mmesh_init()
        {
            // scene_update always nulls mmesh first, so a fresh MMesh is built each time. The
            // early return matters only when this is called on its own.
            if (mmesh != null) return;

            // V2.0
            if (version == 2 && matlas == null)
            {
                matlas = new MAtlas();
                matlas.set_unrotate(true);
                bg.scene_change(new AddDrawableReq(matlas));
            }


            // MMESH
            mmesh = new MMesh(() => 
                {
                    GLMesh ret = Meshing.sprite_mesh();

                    ret.lineColor = new OpenTK.Vector4(1,0.5f,0.5f,0.5f);
                    return ret;
                },
                () => { TexAtlas ret = new TexAtlas(1024); return ret; } );
        }

        //-------------------------------------------------------------------
        // Scene: Bulid mesh and materials
        //-------------------------------------------------------------------
        public void scene_update()
        {
            // CLEANUP
            if (mmesh != null)
            {
                bg.scene_change(new RemDrawableReq(mmesh));
                mmesh = null;
            }

            // Must run after the cleanup above, since mmesh_init does nothing while mmesh is still
            // set.
            mmesh_init();
            List<MarkInfo> marks = controller.model.fetch_marks_list();
            for (int c0 = 0; c0 < marks.Count; c0++)
            {
                MarkInfo mark = marks[c0];

                // With version 1 every mark is redrawn on every rebuild, because atlas_done is set
                // only on the version 2 path.
                if (version == 1)
                {
                    add_one_label(mark);
                    continue;
                }

                if (mark.atlas_done == false)
                {
                    add_one_label(mark);
                    continue;
                }

                if (mark.update_location == true)
                {
                    continue;
                }
            }

            // Returns when nothing was built, which also keeps the log below from reading
            // meshes[0] of an empty list.
            if (version == 1 && mmesh.meshes.Count == 0) return;

            // Insert scene
            OBLADOR.Log.imsg("MMESH built meshes={0} n0={1} atlasses={2}", 
                mmesh.meshes.Count,  mmesh.meshes[0].vertices.Count, mmesh.atlasses.Count);
            bg.scene_change(new AddDrawableReq(mmesh));
        }

        //-------------------------------------------------------------------
        //
        // Add label to custom mesh type.
        //
        // sets (label, image)
        // approximates effect view
        // 
        //-------------------------------------------------------------------
        public void add_one_label(MarkInfo mark)
        {
            sprite_image si;

            float size = 32;
            float bz =  18;

            // A mark already in the atlas is skipped.
            if (mark.atlas_done) return;


            // Icon
            if (mark.type == 0 || mark.type == 1 || mark.type == 4)
            {
                si = ImageUtil.sprite_icon(mark.text, mark.type);
                if (version == 1)
                {
                    mmesh.add_image(si.image, "label icon");
                    Meshing.createSprite(mmesh, mark.location,
                        new CGSize(size, size), new CGPoint(-size / 2.0f, -size / 2.0f));
                }
                else
                {
                    GLMesh v2 = new GLMesh();
                    Meshing.createSprite(v2, mark.location,
                        new CGSize(size, size), new CGPoint(-size / 2.0f, -size / 2.0f));
                    matlas.add_sprite(v2, si, "label icon", ref mark.icon_spec);
                }
            }

            // LABEL NORMAL, REMOVED, FLEET (4, except ICE)
            if (mark.type == 0 || mark.type == 2 || (mark.type == 4  && ! mark.text.StartsWith("ICE") ))
            {
                string text = mark.text;
                // Marks below type 4 get their age in whole hours: one stamped 7200 seconds ago
                // gets "(-2hr)" added.
                if (mark.type < 4) text = text + "(-" + ((FenneRo.clib.time() - (long)mark.timestamp) / 3600).ToString() + "hr)";
                // The loop runs once, so c0 * 128 is always 0. The label sits at an offset of
                // (12.8, -18.6), to the right of a 32-point icon.
                for (int c0 = 0; c0 < 1; c0++)
                {
                    if (version == 1)
                    {
                        si = ImageUtil.sprite_text(text + " OLD");
                        mmesh.add_image(si.image, "label text");
                        Meshing.createSprite(mmesh, mark.location,
                            new CGSize(128, bz), new CGPoint(size * 0.4f + c0 * 128, -(bz / 2.0f + size * 0.3f)));
                    }
                    else
                    {
                        si = ImageUtil.sprite_text(text + " NEW");
                        GLMesh v2 = new GLMesh();
                        Meshing.createSprite(v2, mark.location,
                            new CGSize(128, bz), new CGPoint(size * 0.4f + c0 * 128, -(bz / 2.0f + size * 0.3f)));
                        matlas.add_sprite(v2, si, "label text", ref mark.text_spec);
                        // Only the text branch sets atlas_done, so under version 2 a mark counts
                        // as done once its label is in the atlas.
                        mark.atlas_done = true;
                    }
                }
            }
        }

        //-------------------------------------------------------------------
        public override void scale_changed(bool pinched)
        {
            reload_if_needed("scale");
        }
        //-------------------------------------------------------------------
        public override void move_changed()
        {
            reload_if_needed("move");
        }
        public void reload_if_needed(string type)
        {
        }
    }
}
