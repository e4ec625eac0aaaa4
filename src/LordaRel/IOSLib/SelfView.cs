/*
 * Draws the own-ship sprite in the scene, swaps its texture between active and inactive, and
 * answers touch hit tests. The first scene_update builds the sprite mesh, adds it as a drawable
 * and plays a pop-in animation. Later calls keep that mesh and only upload new vertex offsets.
 * Both calls store the position as lat/lon and as xyz, and hit testing and selection read those
 * values. ani_ship moves linearly from the last interpolated pose to a new one and reports each
 * step through a callback.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using UIKit;
using ObjCRuntime;
using CoreAnimation;
using OpenTK;
using FenneRo;
using LordaRel.XP;
using LordaRel.IOSLib;

namespace LordaRel.IOSLib
{
	public class SelfView:MView
	{
		GLTexture active_texture = new GLTexture ("selfship2_active.png");
		GLTexture inactive_texture = new GLTexture ("selfship2_inactive.png");
		Background bg;
		SelfController ship;
		GLMesh location_mesh;
		public bool animated_in;
		public DateTime last_update;
		Vector3d ship_xyz;
		LLPointD ship_ll;
		bool toggle = false;
		MTapGesture g1;
		MPanGesture g2;
		LLPointD start_pt;
		LLPointD last_pt;
		LLPointD delta_pt;
		float start_rot;
		float last_rot;
		float delta_rot;
		double pulse_timing = 0;
		float last_course = 0;
		public SelfView (Background bg, SelfController ship)
		{
			this.bg = bg;
			this.ship = ship;
			gestures_init ();
			UserInteractionEnabled = true;
			ObjectInteractionEnabled = true;
		}
		static Action ot;
		/// <summary>
		/// Returns this view only when interaction is on and the touch falls within the radius used
		/// by touch_hit. Otherwise it returns null, so the touch goes on to other objects.
		/// </summary>
		public override MView HitObject (CGPoint pt2D, LLPointD ptLL, double timestamp)
		{
			if (!UserInteractionEnabled || !ObjectInteractionEnabled)
				return null;
			if (touch_hit (Meshing.ll_to_xyz (ptLL)))
				return this;
			return null;
		}

		public override void ObjectEnable ()
		{
			Navigation.selection_show (ship_ll, this);
		}

		public override void ObjectTapped ()
		{
			TouchSelect.instance.select_mode_reset ();
		}
		
		public void gestures_init ()
		{
			// Began sets wanted. Ended calls ObjectTapped only if wanted is still set when the
			// gesture finishes.
			g1 = new MTapGesture (g => {
				switch (g.State) {
				case MGestureState.Began:
					g.wanted = true;
					break;
				case MGestureState.Ended:
					if (!g.wanted)
						break;
					ObjectTapped ();
					break;
				}
			});
			AddGestureRecognizer (g1);
		}

		public void scene_update (LLPointD pt, float rot)
		{
			if (location_mesh == null) {
				GLMesh offspring = Meshing.sprite_mesh ();
				Meshing.createSprite (offspring, pt, new CGSize(64, 64), new CGPoint (-31, -27));
				offspring.texture = inactive_texture;
				location_mesh = offspring;
				AddDrawable (offspring);
				ani_newmesh (offspring, "self", () => {
				});
			} else {
				// Later updates reuse the existing drawable. The new sprite is built only to
				// obtain its offsets, which are uploaded into location_mesh.
				toggle = !toggle;
				GLMesh offspring = Meshing.sprite_mesh ();
				Meshing.createSprite (offspring, pt, new CGSize (64f, 64f), new CGPoint (-31, -38));
				location_mesh.upload_offsets (offspring.offsets);
				location_mesh.offsets = offspring.offsets;
			}
			// Cached for touch_hit and vessel_location, so hits follow the most recent position.
			ship_xyz = Meshing.ll_to_xyz (pt);
			ship_ll = pt;
			last_update = DateTime.Now;
		}
		public void ani_newmesh (GLMesh mesh, string key, Action cb)
		{
			// animated_in stays false until the pop-in finishes. pulse_timing then records the
			// clib.mtime at which it finished.
			animated_in = false;
			AnimatePopIn (mesh, key, 0, () => {
				animated_in = true;
				pulse_timing = clib.mtime ();
				cb ();
			});
		}
		bool last_valid = false;
		
		public void ani_ship (GLMesh mesh, string key, LLPointD pt, float rot, Action<LLPointD, float, float> cb)
		{
			OBLADOR.Log.imsg ("ANI SHIP = {0} -> {1}", last_course, rot);
			last_course = rot;
			// On the first call the start pose is set to the target, so there is no delta and the
			// ship does not jump from a default origin.
			if (!last_valid) {
				last_pt = pt;
				last_rot = rot;
				last_valid = true;
			}
			start_pt = last_pt;
			// With last_pt (10, 20) and pt (10.5, 21), delta_pt is (0.5, 1), and at t = 0.5 the
			// callback receives (10.25, 20.5).
			delta_pt = new LLPointD (pt.lat - start_pt.lat, pt.lon - start_pt.lon);
			start_rot = last_rot;
			// Rotation is interpolated on the raw values: from 90 to 120 the delta is 30, so t =
			// 0.5 gives 105.
			delta_rot = rot - start_rot;
			Animator.ani_custom (this, rot, "ship_ani", 1, (float t) => {
				// Storing the interpolated pose means a new call made mid-animation starts from
				// where the ship currently is.
				last_pt = new LLPointD (start_pt.lat + t * delta_pt.lat, start_pt.lon + t * delta_pt.lon);
				last_rot = start_rot + t * delta_rot;
				if (cb != null)
					cb (last_pt, last_rot, t);
			}, () => {
				OBLADOR.Log.imsg ("ANI_DONE");
				Normalise ();
			});
		}
		public void update_texture()
		{
			if (location_mesh == null)
				return;
			// This runs on every Visit, so the texture follows ship.update_active() each frame.
			location_mesh.texture = ship.update_active() ? active_texture : inactive_texture;
		}
		public override void Visit (List<GLMesh> draw_list)
		{
			update_texture ();
			base.Visit (draw_list);
		}
		public void Normalise ()
		{
		}

		public bool touch_hit (Vector3d loc)
		{
			// The radius shrinks as display_scale grows: at scale 2 it is 0.05 in xyz units.
			double radius = 0.1 / TouchMove.instance.display_scale;
			if (MathStd.dist_pt_pt (ship_xyz, loc) < radius)
				return true;
			return false;
		}
		public LLPointD vessel_location ()
		{
			return ship_ll;
		}
	}
}
