/*
 * Keeps the meshes drawn over the chart in two lists and queues the visible ones each frame.
 * add_drawable puts SIMPLE_EARTH, EARTH_TILE and OVERLAY meshes in overlay_base and all other
 * types in extras. Visit filters both lists by the hidden flags and scene toggles and gives each
 * mesh a new Viewport that Animator fills in. It then appends the mesh to the caller's draw list.
 * Removing an EARTH_TILE is deferred until its fade-out animation completes. Adding or removing
 * sets scene_dirty.
 */
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using LordaRel.XP;
using OBLADOR;

namespace LordaRel.IOSLib
{
	//class for managing a drawing canvas that can contain Drawables.
	//render into an existing opengl context that has previously been configured.
	public class OverChartView : MView
	{
		SceneController sceneController;
		private List<GLMesh> overlay_base;
		public List<GLMesh> extras;

		public OverChartView ()
		{
			extras = new List<GLMesh>();
			overlay_base = new List<GLMesh>();
			sceneController = SceneController.instance;
		}

		// call from main the main draw loop to draw one frame.
		public override void Visit(List<GLMesh> draw_list)
		{
			bool multiLayer = SceneController.multiLayer;
			int display_depth = sceneController.display_depth;
			foreach (var drawable in overlay_base) {
				if (drawable.hidden || drawable.hidden2)
					continue;
				// With showOverlay off, the whole overlay list is skipped.
				if (!SceneController.showOverlay)
					continue;
				var tile = drawable as TiledEarthMesh;
				Viewport viewport = new Viewport();
				Animator.instance.apply_viewport_animation(viewport, drawable);
				drawable.viewport = viewport;
				draw_list.Add(drawable);
			}
			foreach(var drawable in extras) {
				if (drawable.hidden || drawable.hidden2) continue;
				if (!show_extra (drawable))	continue;
				if (!match_projection(drawable)) continue;
				Viewport viewport = new Viewport();
				drawable.viewport = viewport;
				Animator.instance.apply_viewport_animation(viewport, drawable);
				var type = drawable.type;
				// Chart outlines also need showChart on and draw only at an outline alpha of 0.01
				// or more. That alpha is copied onto the mesh.
				if (type == MeshType.CHART_OUTLINE) {
					if (!SceneController.showChart)
						continue;
					float alpha = ChartTableSelectX.outline_alpha();
					if (alpha < 0.01f) continue;
					drawable.Alpha = alpha;
				}
				draw_list.Add(drawable);
			}
		}

		// methods for managing foreground objects
		public void add_drawable (GLMesh drawable)
		{						
			if (drawable.debug) {
				Log.imsg("DBG ADD");
			}
			var tp = drawable.GetType();
			if (drawable.type == MeshType.SIMPLE_EARTH) {
				overlay_base.Add(drawable);
			} else if (drawable.type == MeshType.EARTH_TILE) {
				overlay_base.Add(drawable);
			} else if (drawable.type == MeshType.OVERLAY) {
				overlay_base.Add(drawable);
			} else {
				extras.Add(drawable);
			}
			SceneController.scene_dirty = true;
		}

		// call to remove
		public void rem_drawable (GLMesh drawable)
		{
			if (drawable.type == MeshType.SIMPLE_EARTH) {
				drawable.gl_done ();
				overlay_base.Remove (drawable);
			} else if (drawable.type == MeshType.EARTH_TILE) {
				var tile = drawable as TiledEarthMesh;
				// The tile stays in overlay_base, and so keeps drawing, until AnimateOut calls
				// back.
				Animator.instance.AnimateOut (drawable, () => {
					drawable.gl_done ();
					overlay_base.Remove (drawable);
				});
			} else {
				drawable.gl_done();
				extras.Remove (drawable);
				// Removes from both lists, since OVERLAY meshes live in overlay_base. List.Remove
				// does nothing when the mesh is absent.
				overlay_base.Remove (drawable);
			}
			SceneController.scene_dirty = true;
		}

		// call for iteration over all the TiledEarthMesh's
		public void geotile_drawables(List<GLMesh> list)
		{
			// Appends to the caller's list without clearing it.
			foreach (var drawable in overlay_base) {
				if (drawable.type == MeshType.EARTH_TILE) {
					list.Add (drawable);
				}
			}
		}

		// call for the overlay drawables that are not TiledEarthMesh's
		public List<GLMesh> overlay_drawables()
		{	
			List<GLMesh> list = new List<GLMesh>();
			foreach (var drawable in overlay_base) {
				if (drawable.type == MeshType.EARTH_TILE) continue;
				list.Add (drawable);
			}
			return list;
		}

		public bool show_extra(GLMesh mesh) 
		{
			var tp = mesh.GetType();
			if (mesh.type == MeshType.OVERLAY) {
				return SceneController.showOverlay;
			}else if (tp == typeof(MarksController)) {
				return SceneController.showLabels;
			} else if (mesh.type == MeshType.GRID) {
				return SceneController.showLatLines;
			} else if (mesh.type == MeshType.TRACK) {
				return SceneController.showTrack;
			}
			return true;
		}

		public bool match_projection(GLMesh drawable)
		{
			var sp = drawable.screen_projection;
			// Only MERCATOR meshes are ever rejected, and only in spherical mode. Every other
			// projection passes.
			if (sp == SCREEN_PROJECTION.ALL || sp == SCREEN_PROJECTION.SPHERICAL ) {
				return true;
			} else if (sp == SCREEN_PROJECTION.MERCATOR && SceneController.spherical) {
				return false;
			} else {
				return true;
			}
		}
	}
}
