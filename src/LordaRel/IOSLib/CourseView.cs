/*
 * Draws a course between two lat/long points on the scene: a sprite at the destination and a line
 * whose bearing and distance are computed between them. update and the pan gesture feed new
 * locations. scene_update_p2 reuses the destination sprite by uploading new offsets, or else
 * creates it. scene_update_line always rebuilds the line. Hit testing compares the touch with the
 * cached 3D positions of both points. Each Visit runs ani_update before drawing, which animates
 * the markers between unselected, semi-selected and selected sizes.
 */
using System.Collections.Generic;

using CoreGraphics;

using OpenTK;

using LordaRel;
using LordaRel.XP;

using Log = OBLADOR.Log;

namespace LordaRel.IOSLib {
	public class CourseView : MView {
		public course_state state = course_state.unused;

		// it is LL location not screen LL -1, so we can yet use our own good survival conversionds.
		public LLPointD p1_location;
		public LLPointD p2_location;
		bool p1_selected;
		bool p2_selected;
		bool line_selected;
		int p1_expand;
		int p2_expand;
		public bool animated_in;
		public GLMesh p1_mesh;
		public GLMesh p2_mesh;
		public GLMesh line_mesh;
		public GLMesh info_mesh;

		bool great_circle = true;
		bool asmesh = false;
		OpenTK.Vector3d p1_3D = new Vector3d();
		OpenTK.Vector3d p2_3D = new Vector3d();
		int hit_pt = 0;

		MTapGesture g1;
		MPanGesture g2;

		public CourseView() : base() {
			UserInteractionEnabled = true;
			gestures_init();
		}

		/// <summary>
		/// Returns null when interaction is disabled or ObjectInteractionEnabled is set. Otherwise
		/// it converts the touch to 3D and claims it only if it lands near an endpoint.
		/// </summary>
		public override MView HitTest(CGPoint pt2D, LLPointD ptLL, double timestamp) {
			if(! UserInteractionEnabled) {
				return null;
			}
			if(ObjectInteractionEnabled) {
				return null;
			}
			var ptr = Meshing.ll_to_xyz(ptLL);
			if(touch_hit(ptr)) {
				return this;
			}
			return null;
		}


		public override void Visit(List<GLMesh> draw_list) {
			ani_update();
			base.Visit(draw_list);
		}

		public double bearing;
		public double distance;

		/// <summary>
		/// Only stores the location and its 3D position for hit testing. No mesh is built for p1
		/// here.
		/// </summary>
		public void scene_update_p1(OpenTK.Vector3d vertex, LLPointD pt) {
			p1_location = pt;
			p1_3D = Meshing.ll_to_xyz(pt);
		}

		/// <summary>
		/// The field is cleared before removal, so a second call returns early. The callback
		/// captures the old mesh and removes that drawable.
		/// </summary>
		public void p1_reset(bool animate) {
			if(p1_mesh == null) {
				return;
			}
			var old_mesh = p1_mesh;
			p1_mesh = null;
			RemoveMaybeAnimate(old_mesh, "pt1",
				animate,
				() => {
				RemoveDrawable(old_mesh);
				});
		}

		public void scene_update_p2(OpenTK.Vector3d vertex, LLPointD pt) {
			p2_location = pt;
			p2_3D = Meshing.ll_to_xyz(pt);

			var m = Meshing.sprite_mesh();

			Meshing.createSprite(m, pt, 64);
			// An existing sprite is updated in place by uploading the new offsets, so any
			// animation on it keeps running.
			if(p2_mesh != null) {
				p2_mesh.upload_offsets(m.offsets);
			} else {
				ani_record(p2_mesh);
				p2_reset(false);
				m.texture = new GLTexture("dest.png");
				p2_mesh = m;
				AddDrawable(m);
				ani_newmesh(m, "pt2");
			}
		}

		public void p2_reset(bool animate) {
			if(p2_mesh == null) {
				return;
			}
			var old_mesh = p2_mesh;
			p2_mesh = null;
			RemoveMaybeAnimate(old_mesh,
				"pt2", animate, () => {
				RemoveDrawable(old_mesh);
			});
		}

		/// <summary>
		/// Computes bearing and distance first, because the line segment is built from them. The
		/// previous line is dropped without animation before the new one is added.
		/// </summary>
		public void scene_update_line() {
			calc_bd();
			line_reset(false);
			var m = new GLMesh();
			m.disable_depth = true;
			// asmesh starts false, so the line-strip branch is taken: width 3, colour RGBA (1,
			// 0.8, 0, 1).
			if(asmesh) {
			} else {
				m.gl_type = GL_TYPE.GL_LINE_STRIP;
				m.lineWidth = 3;
				m.lineColor = new OpenTK.Vector4(1.0f, 0.8f, 0.0f, 1.0f);
				NavCalc.add_segment_asline(m, p1_location, p2_location, bearing, distance, great_circle);
			}
			
			line_mesh = m;
			AddDrawable(m);
		}

		public void line_reset(bool animate) {
			if(line_mesh == null) {
				return;
			}
			var old_mesh = line_mesh;
			line_mesh = null;
			RemoveMaybeAnimate(old_mesh,
				"line", animate, () => {
				RemoveDrawable(old_mesh);
			});
		}

		GLMesh old_mesh;
		/// <summary>
		/// A pop-in runs only when no previous mesh was recorded and the new mesh is p1_mesh.
		/// animated_in turns true when that pop-in completes. With a recorded mesh, it tries to
		/// move that mesh's running animation onto the new one.
		/// </summary>
		public void ani_newmesh(GLMesh mesh, string key) {
			if(old_mesh == null && mesh == p1_mesh) {
				animated_in = false;
				AnimatePopIn(mesh, key, 0,
					() => {
					animated_in = true;
				});
			} else if(old_mesh != null) {
				if(ani_reuse_animation(old_mesh, mesh, key)) {
					return;
				}
			}
		}

		public void ani_record(GLMesh mesh) {
			old_mesh = mesh;
		}

		/// <summary>
		/// Returns false for a null mesh, or when POPAnimator reports the swap failed.
		/// </summary>
		public bool ani_reuse_animation(GLMesh mesh1, GLMesh mesh2, string key) {
			if(mesh1 == null || mesh2 == null) {
				return false;
			}
			if(! POPAnimator.sharedAnimator.swapObj(mesh1, mesh2)) {
				return false;
			}
			Log.imsg("ANIMATION SWAPPED TO NEW MESH");
			return true;
		}

		/// <summary>
		/// Does nothing until animated_in is true. Levels are 0 (none), 1 (semi) and 2 (selected).
		/// Example: only p1 selected gives want1 = 2 and want2 = 1. A resize runs only when a level
		/// changes, and the new level is stored.
		/// </summary>
		public void ani_update() {
			if(! animated_in) {
				return;
			}
			var want1 = 0;
			var want2 = 0;
			if(p1_selected || p2_selected || line_selected) {
				want2 = want1 = 1;
			}
			if(p1_selected) {
				want1 = 2;
			}
			if(p2_selected) {
				want2 = 2;
			}
			if(want1 != p1_expand) {
				ani_run_resize(p1_mesh, "pt1", p1_expand, want1);
				p1_expand = want1;
			}
			if(want2 != p2_expand) {
				ani_run_resize(p2_mesh, "pt1", p2_expand, want2);
				p2_expand = want2;
			}
		}

		public void ani_run_resize(GLMesh mesh, string name, int cur, int want) {
			// Levels outside 0 to 2 start no animation.
			switch(want) {
			case 2:
				AnimateSelected(mesh, name, null);
				break;
			case 1:
				AnimateSemiSelected(mesh, name, null);
				break;
			case 0:
				AnimateUnselected(mesh, name, null);
				break;
			}
		}

		public void calc_bd() {
			var p1 = p1_location;
			var p2 = p2_location;
			if(great_circle) {
				distance = NavCalc.DistanceGS(p1, p2);
				bearing = NavCalc.BearingGS(p1, p2);
			} else {
				distance = NavCalc.DistanceRL(p1, p2);
				bearing = NavCalc.BearingRL(p1, p2);
			}
		}

		void record_last(OpenTK.Vector3d loc) {
			last_loc = SceneController.geometric3D_to_ll(loc);
		}

		/// <summary>
		/// Removes all three meshes with animation and returns every selection and expansion flag
		/// to its initial value.
		/// </summary>
		public void reset_all() {
			p1_reset(true);
			p2_reset(true);
			line_reset(true);
			state = course_state.unused;
			animated_in = false;
			p1_selected = p2_selected = line_selected = false;
			p1_expand = p2_expand = 0;
		}

		public void gestures_init() {
			// Began marks the gesture as wanted. Ended shows the selection at the destination.
			g1 = new MTapGesture(g => {
				switch(g.State) {
				case MGestureState.Began:
					g.wanted = true;
					break;
				case MGestureState.Ended:
					Navigation.selection_show(p2_location);
					break;
				}
			});
			AddGestureRecognizer(g1);
		}

		/// <summary>
		/// Not called from the constructor. Each Changed event moves the destination to the
		/// finger's lat/long, rebuilds the line and shows the selection there.
		/// </summary>
		public void register_pan() {
			g2 = new MPanGesture(g => {
				switch(g.State) {
				case MGestureState.Began:
					break;
				case MGestureState.Changed:
					var loc = Coord.View2D_to_LL(g.cur_point);
					scene_update_p2(Vector3d.Zero, loc);
					scene_update_line();
					Navigation.selection_show(loc);
					break;
				}
			});
			AddGestureRecognizer(g2);
		}

		public void unselect() {
			p1_selected = false;
			p2_selected = false;
			line_selected = false;
		}

		LLPointD last_loc;
	
		public bool touch_hit(Vector3d loc) {
			// The hit radius shrinks as display_scale grows. Example: display_scale 2 gives 0.1 /
			// 2 = 0.05.
			double max_dist = 0.1 / TouchMove.instance.display_scale;
			var pt1 = p1_3D;
			var pt2 = p2_3D;
			if(MathStd.dist_pt_pt(pt1, loc) < max_dist) {
				return true;
			}
			if(MathStd.dist_pt_pt(pt2, loc) < max_dist) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// The order matters: both endpoints must be stored before scene_update_line computes
		/// bearing and distance from them.
		/// </summary>
		public void update(LLPointD recent_location, LLPointD target_location) {
			scene_update_p1(Vector3d.Zero, recent_location);
			scene_update_p2(Vector3d.Zero, target_location);
			scene_update_line();
		}

		bool ignore_move;
	}
}
