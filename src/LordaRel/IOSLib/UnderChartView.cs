using System.Collections.Generic;
using Newtonsoft.Json;
using LordaRel.XP;
using OpenTK;
using OBLADOR;
using FenneRo;

namespace LordaRel.IOSLib
{
	//class for managing a drawing canvas that can contain Drawables.
	//render into an existing opengl context that has previously been configured.
	public class UnderChartView : MView
	{
		SceneController sceneController;
		/// <summary>
		/// Lists of earth meshes keyed by tile level; SIMPLE_EARTH meshes always go under level 0.
		/// </summary>
		private Dictionary<int,List<GLMesh>> underlay_base;
		MAtlas tiles2;

		public UnderChartView ()
		{
			underlay_base = new Dictionary<int,List<GLMesh>>();
			sceneController = SceneController.instance;
			// Create texture atlas
			if (SceneController.atlas_tiler) {
				// The atlas exists only when atlas_tiler is set, so add_drawable's atlas branch
				// depends on that flag not changing after construction.
				tiles2 = new MAtlas(2048, 10000, 10000);
				AddDrawable(tiles2);
			}
		}

		// call from main the main draw loop to draw one frame.
		public override void Visit(List<GLMesh> draw_list)
		{
			// With the underlay hidden, nothing from this view is queued, including the atlas.
			if (!SceneController.showUnderlay) return;

			bool multiLayer = SceneController.multiLayer;
			int max_level = SceneController.max_geotile_level;
			int min_level = 0;
			if (SceneController.atlas_tiler) {
				// we're using the tile atlas
				if (extras2 != null) {
					foreach (MAtlas atl in extras2) {
						atl.draw_visit(draw_list);
					}
				}
			} else {
				// Levels are queued in ascending order, so coarse tiles reach the draw list before
				// finer ones. Meshes stored above max_geotile_level are never queued.
				for (int ii = min_level; ii <= max_level; ++ii) {
					if (!underlay_base.ContainsKey(ii))
						continue;
					List<GLMesh> level = underlay_base[ii];
					foreach (var drawable in level) {
						if (drawable.hidden || drawable.hidden2)
							continue;
						if (!SceneController.showUnderlay)
							continue;
						var tile = drawable as TiledEarthMesh;
						// A fresh viewport each frame, so animation state is reapplied from
						// scratch rather than accumulated.
						Viewport viewport = new Viewport();
						Animator.instance.apply_viewport_animation(viewport, drawable);
						drawable.viewport = viewport;
						draw_list.Add(drawable);
					}
				}
			}
		}

		// methods for managing foreground objects
		public void add_drawable (GLMesh drawable)
		{						
			var tp = drawable.GetType();
			// The simple earth shares level 0 with the coarsest tiles and is drawn with them.
			if (drawable.type == MeshType.SIMPLE_EARTH) {
				if (!underlay_base.ContainsKey(0))
					underlay_base[0] = new List<GLMesh>();
				underlay_base[0].Add(drawable);
			} else if (drawable.type == MeshType.EARTH_TILE) {
				var tile = drawable as TiledEarthMesh;
				if (SceneController.atlas_tiler) {
					// pack into atlas
					tiles2.add_tile(tile);
					tile.shrink();
					// The image is disposed once packed, and the atlas then holds the pixels.
					if (tile.atlas_tiler_img != null ) {
						tile.atlas_tiler_img.Dispose();
						tile.atlas_tiler_img = null;
					}
				} else {
					int xx = tile.tile_level;
					if (!underlay_base.ContainsKey(xx))
						underlay_base [xx] = new List<GLMesh> ();
					underlay_base [xx].Add (drawable);
				}
			}
			SceneController.scene_dirty = true;
		}

		// call to remove
		public void rem_drawable (GLMesh drawable)
		{
			if (drawable.type == MeshType.SIMPLE_EARTH) {
				// The simple earth is released at once, but a tile stays queued until its fade-out
				// callback runs.
				drawable.gl_done ();
				underlay_base [0].Remove (drawable);
			} else if (drawable.type == MeshType.EARTH_TILE) {
				var tile = drawable as TiledEarthMesh;
				if (SceneController.atlas_tiler) {
				} else {
					var tileD = drawable as TiledEarthMesh;
					Animator.instance.AnimateOut (drawable, () => {
						drawable.gl_done ();
						// The list is looked up by the tile_level the tile has when the callback
						// runs.
						underlay_base [tile.tile_level].Remove (drawable);
					});
				}
			}
			SceneController.scene_dirty = true;
		}

		// call for iteration over all the TiledEarthMesh's
		public void geotile_drawables(List<GLMesh> list)
		{
			foreach (var ii in underlay_base.Keys) {
				foreach (var drawable in underlay_base[ii]) {
					if (drawable.type == MeshType.EARTH_TILE) {
						list.Add (drawable);
					}
				}
			}
		}

		/// <summary>
		/// Only MERCATOR meshes are rejected, and only in globe mode. Every other value passes.
		/// </summary>
		public bool match_projection(GLMesh drawable)
		{
			var sp = drawable.screen_projection;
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
