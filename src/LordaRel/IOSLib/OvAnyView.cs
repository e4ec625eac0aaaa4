/*
 * Places an OvView mesh as a small square centred near the bottom of the screen and gives it the
 * spinner image. Unless the view owns the mesh, it then adds the mesh to the background. animate
 * turns the mesh a fixed step about Z on each call.
 */
using System;
using UIKit;
using CoreGraphics;
using Foundation;

using OpenTK;

using OBLADOR;

namespace LordaRel.IOSLib
{

	public class OvAnyView : OvView
	{
		public static OvAnyView instance;
		Background bg = Background.instance;
		public bool flat = true;
		DateTime start = DateTime.Now;
		float t = 0;
		float t_delta = 0.016666668f;

		public OvAnyView ()
			: base ()
		{
			var s = SceneVC.instance.screen_scale;
			var frame_size = 52;
			// Side is 52 points times the scale, centred horizontally and 18 points above the
			// bottom; e.g. width 750, height 1334 and s 2 give x 323, y 1194, side 104.
			mesh.layer_XFrame = new CGRect (
			                 (mesh.parent_old.width - frame_size * s) / 2.0f, 
			                      mesh.parent_old.height - frame_size * s - (18) * s,
			                     frame_size * s, frame_size * s);
			mesh.also_draw_mesh = false;
			mesh.Alpha = 0.5f;

			// The first constructed view keeps the static slot.
			if (instance == null)
				instance = this;
		}

		public bool hidden {
			get { return mesh.hidden; }
			set { mesh.hidden = value; }
		}
		public CGRect Frame {
			get {
				return mesh.layer_XFrame;
			}
			set {
				mesh.layer_XFrame = value;
			}
		}

		public override void scene_update ()
		{
			base.scene_update ();

			build_mesh ();
			texture_mesh ();
			mesh.mesh_upload (false);
			if (view_owns_mesh) {
				return;
			}
			bg.scene_change (new AddDrawableReq (mesh));
		}

		public void build_mesh ()
		{
			Meshing.createView(mesh, mesh.my_Bounds.Size);
		}

		public void texture_mesh ()
		{
			mesh.texture = new GLTexture ("Spinner.png");
		}

		public void animate ()
		{
			// t grows by 1/60 per call, so after 60 calls the Z rotation is -5 radians.
			t += t_delta;
			var p1 = new Vector2 (140, 140);
			var p2 = new Vector2 (220, 220);
			float r1 = 0;
			float r2 = -1.5707964f;
			float p = MathHelper2.Lerp (r1, r2, Easing.EaseInOut (t, EasingType.Sine));
			mesh.view_Transform = Matrix4.CreateRotationZ(-t * 5);
		}

		public static void Animate (double duration, Action animation, Action completion)
		{
		}

		public static bool shown = false;
	}
}
