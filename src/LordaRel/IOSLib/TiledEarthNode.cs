using System;
using System.Collections.Generic;
using OBLADOR;

namespace LordaRel.IOSLib
{
	/** One web map tile of a TiledEarth layer: its image is fetched into the tile cache, then it
	 * becomes a TiledEarthMesh queued for the scene.
	 */
	public class TiledEarthNode
	{
		public static Background queue;
		/** Drawables made so far. */
		public static int done_in;
		static int guid_count;

		public TiledEarth tiled_earth;
		public TiledEarthMesh drawable; /** The currently displayed set of GL triangles. */
		public int tile_level;
		public int tile_x; /** Column of tile. */
		public int tile_y; /** Row of tile. */
		public TILE_SPLIT split;
		public int source;
		public bool overlay;
		public string global_key;
		public DateTime queue_time;
		public bool abandoned;
		public bool retrieve_pending;
		public bool retrieve_bypass;
		public bool download_only;
		public bool prcc_wanted;
		public bool log_more;
		bool dead;

		public TiledEarthNode (TiledEarth te, int level, int x, int y, TILE_SPLIT split)
		{
			tiled_earth = te;
			tile_level = level;
			tile_x = x;
			tile_y = y;
			this.split = split;
			global_key = te.tile_key (level, x, y, split);
		}

		public void register ()
		{
			tiled_earth.tiles [global_key] = this;
		}

		public void set_source (int source, bool overlay)
		{
			this.source = source;
			this.overlay = overlay;
		}

		public void create_apply (List<TiledEarthNode> retile_queue)
		{
			retile_queue.Add (this);
			queue_time = DateTime.Now;
		}

		/** True if this tile was queued less than 5 seconds ago. */
		public bool time_ok ()
		{
			return (DateTime.Now - queue_time).TotalSeconds < 5;
		}

		public bool AlreadyLocal ()
		{
			if (SceneController.testTiles)
				return true;
			return GeoTileCache.already_local (source, tile_level, tile_x, tile_y, false);
		}

		/** Starts the download; retrieve_pending clears when it has ended. */
		public void RetrieveImage ()
		{
			GeoTileCache.RetrieveImage (source, tile_level, tile_x, tile_y, delegate(UIKit.UIImage img, bool was_404) {
				if (was_404)
					log_tile ("404");
				retrieve_pending = false;
			});
		}

		/** Builds the mesh, textures it from the tile cache and queues it in place of the old one. */
		public void create_drawable ()
		{
			if (dead)
				return;
			TiledEarthMesh m = new TiledEarthMesh (MeshType.EARTH_TILE);
			m.source = source;
			m.overlay = overlay;
			m.split = split;
			m.guid = ++guid_count;
			m.init_tile (tile_level, tile_x, tile_y);
			m.build_mesh (false);
			m.texture_mesh ();
			m.mem_bf = false;
			m.mesh_upload (false);
			m.shrink ();
			if (drawable != null)
				queue.scene_change (new RemDrawableReq (drawable));
			queue.scene_change (new AddDrawableReq (m));
			drawable = m;
			done_in++;
			if (log_more && SceneController.log_geo)
				log_tile ("late");
		}

		/** The drawable is no longer needed. */
		public void hide (int reason)
		{
			if (drawable == null)
				return;
			if (SceneController.log_geo)
				log_tile ("hide " + reason);
			queue.scene_change_first (new RemDrawableReq (drawable));
			drawable = null;
		}

		/** Leaves the layer; a download still under way makes no drawable for it. */
		public void die ()
		{
			dead = true;
			tiled_earth.tiles.Remove (global_key);
		}

		public void log_tile (string where)
		{
			Log.imsg ("{0} tile {1}/{2}/{3} split={4} source={5} pending={6} abandoned={7} drawable={8}", where, tile_level, tile_x, tile_y, split, source, retrieve_pending, abandoned, drawable != null);
		}
	}
}
