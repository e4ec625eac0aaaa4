/*
 * Sets up one view-aligned, half-transparent mesh in a 200×200 frame scaled by
 * SceneController.ScreenScale. scene_update runs the steps in order: geometry from
 * Meshing.createView over the mesh bounds, then the grid texture, then upload, then an add request
 * to Background.instance.
 */
using System;
using System.Drawing;

using CoreGraphics;
using Foundation;
using UIKit;
using OpenTK;

namespace LordaRel.IOSLib
{
	public class OvAnimatedView
	{
		public GLMesh mesh;
		DateTime start = DateTime.Now;
		float t = 0;
		float t_delta = 0.016666668f;
		bool ani_done = false;
		/// <summary>
		/// Points at the most recently constructed instance.
		/// </summary>
		public static OvAnimatedView instance;
		public bool flat = true;

		public OvAnimatedView ()
		{
			mesh = new GLMesh ();
			mesh.gl_type = GL_TYPE.GL_LINE_STRIP;
			mesh.gl_type = GL_TYPE.GL_TRIANGLE_STRIP;
			mesh.disable_depth = true;
			mesh.also_draw_mesh = true;
			mesh.lineColor = new Vector4 (1.0f, 0.5f, 0.5f, 0.5f);
			mesh.Alpha = 0.5f;

			var s = SceneController.ScreenScale;
			mesh.layer_XFrame = new CGRect (0 * s, 0 * s, 200 * s, 200 * s);
			instance = this;
		}

		public void build_mesh (bool test)
		{
			int pts = 8;
			Meshing.createView(mesh, mesh.my_Bounds.Size);
		}

		public void texture_mesh ()
		{
			mesh.texture = new GLTexture ("grid256.png");
		}

		public void scene_add (Background bg)
		{
			bg.scene_change (new AddDrawableReq (mesh));
		}

		public void scene_update ()
		{
			mesh.view_aligned = true;
			build_mesh (false);
			texture_mesh ();
			mesh.mesh_upload (false);
			scene_add (Background.instance);
		}

		public void animate ()
		{
			ani_hook ();

			if (!SceneController.test_animate)
				return;
		}

		/// <summary>
		/// Latches ani_done on the first call, so every later call returns at once.
		/// </summary>
		private void ani_hook ()
		{
			if (ani_done)
				return;
			ani_done = true;
		}

		public static bool shown = false;
	}
}
