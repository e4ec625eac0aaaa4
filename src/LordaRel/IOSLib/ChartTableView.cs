/*
 * Collects chart tiles, chart outlines and shared meshes into each frame's draw list, and forwards
 * TouchMove scale and move events to the controller. Tiles go either into an MAtlas or into
 * per-chart lists keyed by chart name. These lists are drawn in chart_order, and order_front moves
 * a chart to the end so it is drawn last. Tiles take their alpha from chart_alpha and outlines
 * from outline_alpha, so fading follows the ChartTableSelectX state. A tile name maps to one live
 * mesh at a time through de_duplicate.
 */
using System;
using OpenTK;
using System.Collections.Generic;
using FenneRo;
using System.Linq;

namespace LordaRel.IOSLib {
	// this MView is where the tiles live

	public class ChartTableView : MView {

		public static ChartTableView instance;
		SceneController sceneController;

		Dictionary<string, List<GLMesh>> chart_tiles;
		List<GLMesh> chart_outlines;
		Dictionary<string, GLMesh> de_duplicate; // duplicate keys to drawables
		List<string> chart_order;
		ChartTableSelectX chartsel;
		ChartTableController controller;

		public ChartTableView(ChartTableController controller) {
			instance = this;
			this.controller = controller;
			chart_order = new List<string>();
			chart_tiles = new Dictionary<string, List<GLMesh>>();
			de_duplicate = new Dictionary<string, GLMesh>();
			chart_outlines = new List<GLMesh>();
			sceneController = SceneController.instance;
			this.chartsel = new ChartTableSelectX ();

			TouchMove.listen_scale (this);
			TouchMove.listen_move (this);

			if (SceneController.atlas_tiler) {
				tiles2 = new MAtlas (2048, 10000, 10000);
				AddDrawable (tiles2);
			}
		}

		MAtlas tiles2;

		public override void Visit(List<GLMesh> draw_list) {
			if (Tracer.chan1) {
				Tracer.chan2 = true;
			}

			if (SceneController.atlas_tiler) {

				if (this.extras2 != null) {
					// Atlas mode draws each atlas in extras2 instead of the per-chart tile lists.
					foreach (MAtlas mem in extras2) {
						mem.draw_visit (draw_list);
					}				
				}

			} else {

				foreach (string chart_name in chart_order) {
					List<GLMesh> tiles = chart_tiles [chart_name];
					if (tiles == null) {
						// chart 'down' ???
						continue;
					}
					if (!SceneController.showChart) {
						continue;
					}
					foreach (GLMesh mem in tiles) {
						if (mem.hidden || mem.hidden2) {
							continue;
						}
						// A fresh Viewport is made for each mesh every frame and filled in by the
						// animator before the mesh is queued.
						Viewport vp = new Viewport ();
						mem.viewport = vp;
						Animator.instance.apply_viewport_animation (vp, mem);
						mem.Alpha = ChartTableSelectX.chart_alpha ();
						draw_list.Add (mem);
					}
				}

			}

			foreach (GLMesh mem in chart_outlines) {
				if (mem.hidden || mem.hidden2) {
					continue;
				}
				// The projection filter applies to every outline type; the showChart and alpha
				// checks below apply only to CHART_OUTLINE meshes.
				if (!match_projection (mem)) {
					continue;
				}
				
				Viewport vp = new Viewport ();
				mem.viewport = vp;
				Animator.instance.apply_viewport_animation (vp, mem);
				if (mem.type == MeshType.CHART_OUTLINE) {
					if (!SceneController.showChart) {
						continue;
					}
					float alpha = ChartTableSelectX.outline_alpha ();
					if (alpha < 0.01) {
						continue;
					}
					mem.Alpha = alpha;
				}
				draw_list.Add (mem);
			}

			// present common stuff

			CommonMesh common = sceneController.common_mesh;
			// Shared meshes are uploaded once each time the dirty flag is set, then added to every
			// frame while main owns them.
			if (common.owned_by_main) {
				if (common.dirty) {
					foreach (GLMesh mem in common.mmesh.meshes) {
						mem.mesh_upload (false);
					}
					common.dirty = false;
				}
				foreach (GLMesh mem in common.mmesh.meshes) {
					draw_list.Add (mem);
				}

				common.stop = true;

			}
		}

		public void add_drawable(GLMesh drawable) {
			if (drawable.debug) {
				OBLADOR.Log.imsg ("DBG ADD");
			}
			Type t = drawable.GetType ();
			if (drawable.type == MeshType.CHART_TILE) {

				// In atlas mode the tile is copied into tiles2 and then shrunk, and its source
				// image is disposed.
				TiledChartMesh tcm = drawable as TiledChartMesh;

				if (SceneController.atlas_tiler) {
					tiles2.add_tile (tcm);
					tcm.shrink ();
					if (tcm.atlas_tiler_img != null) {
						tcm.atlas_tiler_img.Dispose ();
						tcm.atlas_tiler_img = null;
					}

				} else {
					List<GLMesh> cht;
					if (chart_tiles.ContainsKey (tcm.chart_name)) {
						cht = chart_tiles [tcm.chart_name];
					} else {
						cht = new List<GLMesh> ();
						// A newly seen chart is inserted at the front, so it is drawn under charts
						// already present.
						chart_order.Insert (0, tcm.chart_name);
						chart_tiles.Add (tcm.chart_name, cht);
					}

					// kill dups
					string key = tcm.tile_name;
					// A tile with the same tile_name replaces the earlier mesh, which is released
					// and removed from this chart's list.
					bool dup = de_duplicate.ContainsKey (key);
					if (dup) {
						GLMesh doomed = de_duplicate [key];
						de_duplicate.Remove (key);
						doomed.gl_done ();
						cht.Remove (doomed);
					}
					de_duplicate.Add (key, drawable);
					cht.Add (drawable);
				}

			} else if (drawable.type == MeshType.CHART_OUTLINE) {
				chart_outlines.Add (drawable);
			}
			SceneController.scene_dirty = true;
		}

		public void rem_drawable(GLMesh drawable) {
			if (drawable.type == MeshType.CHART_TILE) {
				TiledChartMesh tcm = drawable as TiledChartMesh;
				// Tiles are only scheduled for removal here, while outlines animate out and are
				// released and dropped when the animation completes.
				sceneController.remove_asap_schedule (tcm);
			} else if (drawable.type == MeshType.CHART_OUTLINE) {
				Animator.instance.AnimateOut (drawable, () => {
					drawable.gl_done ();
					chart_outlines.Remove(drawable);
				});
			}
			SceneController.scene_dirty = true;
		}

		public void delayed_remove(GLMesh drawable) {
			drawable.gl_done ();
			TiledChartMesh tcm = drawable as TiledChartMesh;
			if (!chart_tiles.ContainsKey (tcm.chart_name)) {
				// chart expired
				return;
			}
			// The Contains check stops a tile that a newer same-named tile has already replaced
			// from deleting the newer tile's de_duplicate entry; the mesh is released either way.
			if (chart_tiles [tcm.chart_name].Contains (drawable)) {
				chart_tiles [tcm.chart_name].Remove (drawable);
				string key = tcm.tile_name;
				if (de_duplicate.ContainsKey (key)) {
					de_duplicate.Remove (key);
				}
			}

		}

		public List<GLMesh> chart_drawables() {
			List<GLMesh> ret = new List<GLMesh> ();
			foreach (string chart_name in chart_tiles.Keys) {
				List<GLMesh> cht = chart_tiles [chart_name];
				foreach (GLMesh mem in cht) {
					ret.Add (mem);
				}
			}
			return ret;
		}

		/// <summary>
		/// Returns the live per-chart lists in draw order, not copies.
		/// </summary>
		public List<List<GLMesh>> chart_top_tiles() {
			List<List<GLMesh>> ret = new List<List<GLMesh>> ();
			foreach (string chart_name in chart_order) {
				ret.Add (chart_tiles[chart_name]);
			}
			return ret;
		}

		public void order_front(string chart) {
			if (!chart_order.Contains (chart)) {
				return;
			}
			chart_order.Remove (chart);
			chart_order.Add (chart);
		}

		public bool match_projection(GLMesh drawable) {
			switch (drawable.screen_projection) {
			case SCREEN_PROJECTION.ALL:
			case SCREEN_PROJECTION.NONE:
				return true;
			case SCREEN_PROJECTION.MERCATOR:
				// Mercator meshes are drawn only when the scene is not spherical.
				if (!SceneController.spherical) {
					return true;
				}
				return false;
			}
			return true;
		}


		public override void scale_changed(bool pinch_gesture) {
			controller.viewport_dirty(false, true, pinch_gesture);
		}

		public override void move_changed() {
			controller.viewport_dirty(true, false, false);
		}
	}
} // namespace
