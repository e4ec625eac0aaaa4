/*
 * Base for screen-aligned views: the constructor makes one view-aligned mesh with depth disabled,
 * sized against SceneVC.instance's screen bounds. Subclasses reach the mesh through the mesh
 * property and override scene_update and the touch hooks.
 */
using UIKit;
using System.Collections.Generic;

namespace LordaRel.IOSLib
{
	public class OvView
	{
		private UIColor backgroundColor;
		private List<OvView> subviews;
		private List<GLMesh> meshes = new List<GLMesh> ();
		/// <summary>
		/// When true, OvAnyView.scene_update builds and uploads the mesh but does not add it to the
		/// background.
		/// </summary>
		public bool view_owns_mesh;

		public OvView ()
		{
			var my_mesh = new GLMesh ();
			my_mesh.view_aligned = true;
			my_mesh.parent_old = SceneVC.instance.screen_bounds_ivec;
			my_mesh.gl_type = GL_TYPE.GL_LINE_STRIP;
			my_mesh.gl_type = GL_TYPE.GL_TRIANGLE_STRIP;
			my_mesh.disable_depth = true;
			my_mesh.also_draw_mesh = true;
			my_mesh.lineColor = new OpenTK.Vector4 (1.0f, 0.5f, 0.5f, 1.0f);
			meshes.Add (my_mesh);
		}

		public GLMesh mesh {
			get {
				return meshes [0];
			}
		}

		public virtual void scene_update ()
		{
		}

		public virtual void TouchesBegan ()
		{
		}

		public virtual void TouchesMoved ()
		{
		}

		public virtual void TouchesEnded ()
		{
		}

		public void AddGestureRecognizer (UIGestureRecognizer gestureRecognizer)
		{
		}
	}
}
