using System;
using System.Collections.Generic;
using OpenTK;
using FenneRo;
namespace LordaRel.IOSLib
{
	/** A raster chart composed of stripped tiles.
	 */
	public class TiledChartNode
	{
		public static Background queue;
		public Chart chart;
		TiledChartNode top;
		public TiledChart tiled_chart;
		public TiledChartMesh drawable; /** The currently displayed set of GL triangles. */
		public GLMesh mesh;
		string chart_name;
		public string global_key;
		public int tile_level;
		public int tile_reduction_level;
		public int tile_x; /** Column of tile. */
		public int tile_y; /** Row of tile. */
		public int tot_tiles;
		LLPointD top_left;
		LLPointD bot_right;
		LLRegion tile_region;
		public double tile_resolution;
		public int reduction_max = 4;
		public DateTime queue_time;
		public bool drawable_deleted;
		public bool fresh_wanted;
		public bool image_pending;
		public bool prcc_wanted;
		int last_target;

		/** Create a new stripped chart tile.
		 * @param chart The containing chart.
		 * @param tiled_chart The tiled chart.
		 * @param tile_reduction Subsample reduction level for tile.
		 * @param tile_x Tile column.
		 * @param tile_y Tile row.
		 * */
		public TiledChartNode (Chart chart, TiledChart tiled_chart, TiledChartNode top, string chart_name, int tile_reduction, int tile_x, int tile_y)
		{
			// The level is derived before any extent is computed, because tot_tiles and hence
			// every corner below depend on it.
			tile_level = TiledChart.reduction_to_level (tile_reduction);
			this.tile_reduction_level = tile_reduction;
			this.tiled_chart = tiled_chart;
			this.chart = chart;
			this.chart_name = chart_name;
			this.tile_x = tile_x;
			this.tile_y = tile_y;
			// A null top makes this node its own top.
			this.top = top != null ? top : this;
			tot_tiles = TiledEarth.level_to_tiles (tile_level);
			// Corners are fractions of Chart.top_size; with tot_tiles 4 and tile_x 1, left is 0.25
			// and right 0.5 of the chart width.
			float chart_top_left_x = (float)tile_x / (float)tot_tiles * Chart.top_size;
			float chart_top_left_y = (float)tile_y / (float)tot_tiles * Chart.top_size;
			float chart_bot_right_x = (float)(tile_x + 1) / tot_tiles * Chart.top_size;
			float chart_bot_right_y = (float)(tile_y + 1) / tot_tiles * Chart.top_size;
			top_left = chart.llForChartPixel (chart_top_left_x, chart_top_left_y);
			chart.llNormalise (ref top_left);
			bot_right = chart.llForChartPixel (chart_bot_right_x, chart_bot_right_y);
			chart.llNormalise (ref bot_right);
			// A tile whose corners share a latitude or longitude has no area; the global
			// show_failed flag is set and construction still continues.
			if (bot_right.lat == top_left.lat || bot_right.lon == top_left.lon) {
				Charting.show_failed = true;
			}
			tile_region = new LLRegion (top_left.lat, bot_right.lat, top_left.lon, bot_right.lon);
			int d = (SceneController.glport_size_px.width + SceneController.glport_size_px.height) / 2;
			// Longitude span as a fraction of the full circle, times pi; a 90 degree span gives
			// 0.25 * pi, about 0.785.
			double rel_size = ((tile_region.lon_max - tile_region.lon_min) / 360) * Math.PI;
			// Scaled by the mean of the GL port width and height, so the value grows with the
			// viewport.
			tile_resolution = (rel_size / Chart.tile_res) * d;
			global_key = tiled_chart.tile_key (tile_reduction_level, tile_x, tile_y, TILE_SPLIT.NONE);
			// Dictionary.Add throws if a node with the same key is already registered, so each
			// reduction, column and row may be built once until die removes it.
			tiled_chart.tiles.Add (global_key, this);
		}

		static int tile_count = 1;
		/** After a mesh has been created, move it to a Drawable and queue it for the scene.
		 */
		public void create_drawable ()
		{
			TiledChartMesh m = new TiledChartMesh (MeshType.CHART_TILE);
			m.init_tile (this, chart_name, top_left, bot_right);
			bool color_to_gray = false;
			m.build_mesh (false);
			m.texture_mesh (color_to_gray);
			if (SceneController.apply_common) {
				CommonMesh c = SceneController.instance.common_mesh;
				// Waits in 10 ms steps until the main side releases the common mesh or it is
				// stopped.
				while (c.owned_by_main && !c.stop) {
					System.Threading.Thread.Sleep (10);
				}
				if (!c.stop) {
					GLMesh s2 = c.mmesh.cur_mesh;
					Meshing.createSurface (s2, m.source_projection, m.screen_projection, SceneController.MESH_SPAN, SceneController.MESH_TRIANGLE_COUNT2, top_left, bot_right, new LLPointD (0, 0));
					// tile_count starts at 1 and only grows, so this branch runs on every pass
					// that reaches it.
					if (tile_count++ > 0) {
						s2.mesh_dirty = true;
						c.owned_by_main = true;
						c.dirty = true;
						c.stop = true;
					}
				}
			}
			m.mem_bf = false;
			m.mesh_upload (false);
			m.shrink ();
			// With the common mesh in use the new mesh is never queued as a drawable and drawable
			// is left unchanged.
			if (!SceneController.apply_common) {
				// The old drawable is removed before the new one is added so the scene never holds
				// both.
				if (drawable != null) {
					queue.scene_change (new RemDrawableReq ((GLMesh)drawable));
					drawable = null;
				}
				queue.scene_change (new AddDrawableReq ((GLMesh)m));
				drawable = m;
			}
		}

		/** The Drawable is no longer needed.
		*/
		public void hide ()
		{
			if (drawable == null) {
				return;
			}
			// Queued at the front so the removal runs before requests already waiting.
			queue.scene_change_first (new RemDrawableReq ((GLMesh)drawable));
			drawable_deleted = true;
			drawable = null;
		}

		/** Remove this tile from the scene.
		 * */
		public void die ()
		{
			if (tiled_chart.tiles.ContainsKey (global_key)) {
				tiled_chart.tiles.Remove (global_key);
			}
		}

		/** Add this tile to a mesh generation queue.
		 * @param remesh_queue The queue.
		 * */
		public void remesh (List<TiledChartNode> remesh_queue)
		{
			remesh_queue.Add (this);
		}
		/** Queue this tile for display if it is in the pixel radius of the clip region
		 * @param retile_queue Queue to add to.
		 * */
		public void retile (List<TiledChartNode> retile_queue)
		{
			if (SceneController.retile_disable) {
				return;
			}
			// Negative reduction levels are never queued.
			if (tile_reduction_level < 0) {
				return;
			}
			if (Background.orientation == null) {
				return;
			}
			LLRegion clip_area = Background.orientation.approx_llregion;
			bool clipped_in = clip_area.containsRegion (tile_region) && resolution_ok ();
			bool is_grid_only = drawable != null && drawable.grid_only;
			int target = SceneController.target_level (chart);
			if (clipped_in) {
				if (drawable == null || is_grid_only) {
					// image_pending keeps a tile from being queued twice while its image is
					// loading.
					if (!image_pending) {
						retile_queue.Add (this);
						image_pending = true;
						queue_time = DateTime.Now;
					}
				}
			}
			if (!clipped_in && drawable != null) {
				hide ();
			}
			// Set on every call, including when the tile was not queued.
			fresh_wanted = clipped_in;
		}

		public void create_apply (List<TiledChartNode> retile_queue)
		{
			retile_queue.Add (this);
			queue_time = DateTime.Now;
		}

		public bool resolution_ok ()
		{
			// The coarsest level always passes, so some tile can always cover the view.
			if (tile_reduction_level == reduction_max) {
				return true;
			}
			double screen_resolution = Background.orientation.screen_resolution;
			float res = Chart.res_limit;
			if (SceneController.retile_less) {
				// Six times the limit means finer tiles are accepted only at much higher tile
				// resolution.
				res *= 6;
			}
			if (tile_resolution > screen_resolution * res)
				return true;
			return false;
		}

		/** True if this tile is not outdated.
		 */
		public bool time_ok ()
		{
			// Whole seconds since queueing; a tile queued 5 or more seconds ago counts as
			// outdated.
			int age = (int)(DateTime.Now - queue_time).TotalSeconds;
			bool ok = age < 5;
			if (!ok) {
				Console.WriteLine ("TOO OLD: age={0}",age);
			}
			return ok;
		}

		/** Load this tiles image without creating mesh.
		 */
		public void pretile ()
		{
			TiledChartMesh m = new TiledChartMesh (MeshType.CHART_TILE);
			m.init_tile (this, chart_name, top_left, bot_right);
			bool color_to_gray = false;
			m.load_kap_texture (color_to_gray, true);
		}

		public static string tilename (string name, TiledChartNode tile)
		{
			// For name "abc", level 2, column 3, row 4 this gives "abc_abc_2_3_4.png".
			string fn = string.Format ("{0}_{1}_{2}_{3}_{4}.png", name, name, tile.tile_reduction_level, tile.tile_x, tile.tile_y);
			return fn;
		}
	}
}
