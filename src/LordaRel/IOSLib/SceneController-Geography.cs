using System;
using System.Collections.Generic;
using System.Linq;



using OBLADOR; // logging

using UIKit;
using CoreGraphics;
using CoreFoundation;
using CoreAnimation;
using Foundation;

// currently not using this
using SharpCompress.Common;

using OpenTK;
using OpenGLES;



using Newtonsoft.Json;
using System.Xml.Linq;

using MonoTouch.Dialog;

namespace LordaRel.IOSLib
{
	// temporarily copied here
	public partial class Geography {

		public static Background queue;

		public static OvSimpleEarth simple_earth;

		public static TiledEarth tiled_underlay;
		public static TiledEarth tiled_overlay;

		/// <summary>
		/// Tiles whose image is fetched; process_async_tiles turns them into drawables in batches
		/// so no frame blocks for long.
		/// </summary>
		static List<TiledEarthNode> remesh_queue = new List<TiledEarthNode>();
		static List<TiledEarthNode> retile_queue = new List<TiledEarthNode>();

		// TiledEarthNodes waiting to to take from retile queue, if they are already retrieved locally or when the http download in the background is complete (via UpdateCallback) - added downstream of the step when checking for existing file involves stat and might check mustang
		static List<TiledEarthNode> pending_download_cb_queue = new List<TiledEarthNode>();

		/// <summary>
		/// Only one of first_tile, relayer_trigger and remesh_trigger is handled per calc_updates
		/// call, in that order of priority.
		/// </summary>
		static bool relayer_trigger;
		static bool remesh_trigger;

		// res based count
		public static float TILE_RES = 1.8f;

		static bool first_tile;

		// list of packed sid/tid/lev entries on MRU list of recently downloaded
		public static List<string> mru_entries = new List<string>();

		public Geography ()
		{
		}

		/// <summary>
		/// reinit runs before GeoTileCache.Init, so the layers are built before the cache is set
		/// up.
		/// </summary>
		public static void init() {
			reinit();
			GeoTileCache.Init();
		}

    /// <summary>
    /// Drops every current layer; the simple earth mesh leaves the scene through the background
    /// queue and tiled layers discard their pending tiles.
    /// </summary>
    static void remove_old() {
      if (simple_earth != null) {
        queue.scene_change (new RemDrawableReq (simple_earth.mesh));
        simple_earth = null;
      }
      if (tiled_underlay != null) {
        // clean up the queue if any tiles pending()
        tiled_underlay.discard_tiles();
        tiled_underlay = null;
      }
      if (tiled_overlay != null) {
        // clean up the queue if any tiles pending()
        tiled_overlay.discard_tiles();
        tiled_overlay = null;
      }
    }

		/// <summary>
		/// Hides the old meshes at once; the full rebuild waits for the next calc_updates, which
		/// calls reinit.
		/// </summary>
		public static void trigger_relayer2(List<GLMesh> old_drawables) {
			GLMesh.hide_drawables(old_drawables);
			relayer_trigger = true;
		}

		public static void trigger_remesh(List<GLMesh> old_drawables) {
			GLMesh.hide_drawables(old_drawables);
			remesh_trigger = true;
		}


		/// <summary>
		/// Does nothing while the viewport is animating, so no tiling or meshing work runs during
		/// the motion.
		/// </summary>
		public static void calc_updates () {

			if (TouchMove.instance.viewport_ani) {
				return;
			}

	    new LordaRel.XP.Dbg.StopWatch();

			// A fresh reinit sets first_tile, so the next call retiles once and returns without
			// touching the other triggers.
			if (first_tile) {
				retile();
				first_tile = false;
				return;
			}else if (relayer_trigger) {
				relayer_trigger = false;
				reinit();
			}else if (remesh_trigger) {
				remesh_trigger = false;
				remesh();
			}else{
				retile();
			}

		}

		private static void reinit () {
			// update UI ?
			remove_old();

			// add back any existing

			if (SceneController.showUnderlay) {
				if (SceneController.underlayType == LAYER_TYPE.SIMPLE) {
					simple_earth_create();
				}else if (SceneController.underlayType == LAYER_TYPE.TILED) {
					tiled_underlay = new TiledEarth(SceneController.underlayTileSource, false);
				}
			}
			if (SceneController.showOverlay) {
				if (SceneController.overlayType == LAYER_TYPE.TILED) {
					tiled_overlay = new TiledEarth(SceneController.overlayTileSource, true);
				}
			}

			// Makes the next calc_updates fill the retile queue for the new layers.
			first_tile = true;
		}

		public static void remesh () {

			// With atlas_tiler set, remeshing waits until TiledEarthNode.done_in is no longer
			// negative.
			if ((SceneController.atlas_tiler == true) && (TiledEarthNode.done_in < 0)) {
				return;
			}

			Log.imsg("remesh");

			// underlay
			if (tiled_underlay != null) {
				tiled_underlay.remesh(remesh_queue); 
			}

			// overlay
			if (tiled_overlay != null) {
				tiled_overlay.remesh(remesh_queue); 
			}

			// simple earth
			if (simple_earth != null) {
				// The old simple earth mesh is removed before a new one is created, so two globes
				// are never drawn.
				queue.scene_change (new RemDrawableReq (simple_earth.mesh));
				simple_earth_create();
			}
		}



		/// <summary>
		/// Returns true while either the remesh queue or the retile queue still holds work. Both
		/// loops share one budget of 20 items per call, so a call that drains 20 remesh entries
		/// starts no retiles.
		/// </summary>
		public static bool process_async_tiles () {

			int created = 0;

			double sres = Background.orientation.screen_resolution;

			// make this low, very low.. check os version and set accordingly, older devices
      // long duration means that this thread can block others
			int limit = 20;

			// Remesh work comes first, and retiling is not reached until this queue is empty.
			while (remesh_queue.Count > 0 && limit > 0 ) {

				// catch a reset
				if (Background.processing_reset) {

					// make sure any bitmap info is released here
					foreach (TiledEarthNode done in remesh_queue) {
						done.abandoned = true;
					}

					remesh_queue.Clear();

					Log.imsg("REMESH QUEUE_CLEAR");
					break;
				}


				TiledEarthNode item = remesh_queue[0];
				remesh_queue.Remove(item);

				item.create_drawable();

				limit --;
			}

			if (remesh_queue.Count > 0) {
				// still processing
				return true;
			}

			if (SceneController.log_tiling) {
				log_retile_queue();
			}

			// create drawables for items whose download has completed

			List<TiledEarthNode> done_list = new List<TiledEarthNode>();
			// Items are collected into done_list first and removed afterwards, because the list
			// cannot be changed while it is enumerated.
			foreach (TiledEarthNode item in pending_download_cb_queue) {
				if (false == item.retrieve_pending) {

					if (item.download_only) {
						Console.WriteLine("aaa");
					}else{
						item.create_drawable();
					}
					done_list.Add(item);
				}
			}

			foreach (TiledEarthNode item in done_list) {
				if (item.download_only) {
					Console.WriteLine("DUMMY removing from pending_download_cb_queue {0}/{1}/{2}", item.tile_level, item.tile_x, item.tile_y);
				}
				pending_download_cb_queue.Remove(item);
			}


			while (retile_queue.Count > 0 && limit > 0) {

				Background.showBusy();

				// catch a reset
				if (Background.processing_reset) {

					// any remaining retile queue entries should be marked abandoned
					foreach (TiledEarthNode done in retile_queue) {
						done.abandoned = true;
					}

					retile_queue.Clear();
					Log.imsg("RETILE QUEUE_CLEAR");
					break;
				}

				if (pending_download_cb_queue.Count > 0) {
					Log.imsg("GEO_QUEUE pending awaiting web download (pending_queue) n={0}", pending_download_cb_queue.Count );
				}

				// this functions a bit like a cooperatively scheduled process;
				// we dont want to gum up the UI thread with image crunching at the expense of
				// device interaction, so stop while too many downloads are pending

				if (pending_download_cb_queue.Count > 8) {
					break;
				}

				TiledEarthNode item = retile_queue[0];
				retile_queue.Remove(item);

				// A node that fails time_ok is abandoned and does not use up any of the budget.
				if ( ! item.time_ok() ) {
					item.abandoned = true;
					continue;
				}

				if (!SceneController.offline_mode) {
					process_lower_tiles ( item );
				}

				// Tiles not held locally wait in the pending queue until retrieve_pending clears;
				// tiles held locally are drawn at once.
				if (false == item.AlreadyLocal() ) {
					item.retrieve_pending = true;
					pending_download_cb_queue.Add(item);
					item.RetrieveImage();
				}else{
					item.retrieve_bypass = true;
					item.create_drawable();
					item.retrieve_pending = false;
				}

				limit --;
				created ++;
			}

			// Flushed once per call rather than once per tile.
			GeoTileCache.tile_record_flush();

			if (SceneController.log_tiling) {
				Log.imsg("CREATED={0}", created);
			}

			// is there any work left to do ?
			if (retile_queue.Count > 0) {
				return true;
			}

			return false;
		}


		/// <summary>
		/// Queues download-only fetches of each ancestor tile down to level 8. For example, level
		/// 11 x=1000 y=600 gives 10/500/300, then 9/250/150, then 8/125/75.
		/// </summary>
		static void process_lower_tiles ( TiledEarthNode item ) {

			int next_level = item.tile_level;
			int next_x = item.tile_x;
			int next_y = item.tile_y;

			while(next_level > 8) {

				next_level --;
				next_x = (int)(next_x/2);
				next_y = (int)(next_y/2);

				if (SceneController.log_geo) {
					Log.imsg("GEOGRAPHY: Lower tile DUMMY DOWNLOAD ADDED {0}/{1}/{2}", next_level, next_x, next_y);
				}

				string tk = item.tiled_earth.tile_key( next_level, next_x, next_y, TILE_SPLIT.NONE );

				// A key already in the MRU list is moved to the end and skipped, so recently seen
				// ancestors are not fetched again.
				if (mru_entries.Contains(tk)) {
					// move it to the end of the list
					mru_entries.Remove(tk);
					mru_entries.Add(tk);
					continue;
				}

        // 40 is a reasonable magic value - memory is probably not an issue here
				if (mru_entries.Count > 40) {
					mru_entries.RemoveAt(0);
				}

				TiledEarth te = item.tiled_earth;

				// A tile already cached is only recorded in the MRU list and is not downloaded.
				if ( GeoTileCache.already_local( te.source, next_level, next_x, next_y, false ) ) {
					mru_entries.Add(tk);
					continue;
				}

				TiledEarthNode tile = new TiledEarthNode(te, next_level, next_x, next_y, TILE_SPLIT.NONE );
				tile.set_source( te.source, te.overlay );
				tile.retrieve_pending = true;
				tile.download_only = true;
				// Download-only tiles are removed from the pending queue once retrieved and never
				// get a drawable.
				pending_download_cb_queue.Add(tile);

				if (SceneController.log_geo) {
					Log.imsg("GEOGRAPHY: Lower tile DUMMY adding to pending_download_cb_queue {0}/{1}/{2}", tile.tile_level, tile.tile_x, tile.tile_y);
				}

				tile.RetrieveImage();

				mru_entries.Add(tk);

			}
		}






		static void log_retile_queue () {
			Log.imsg("--- LEN={0}", retile_queue.Count);
			foreach (TiledEarthNode item in retile_queue) {
				item.log_tile("log_retile_queue");
			}
		}

		public static void check_pending (TiledEarthNode node) {
		}

		public static void check_retile (TiledEarthNode node) {
		}


		/// <summary>
		/// When both layers exist, the overlay's primary_depth wins for display_depth, and
		/// display_depth is 0 when neither exists.
		/// </summary>
		static void retile () {

			int depth = 0;

			if (tiled_underlay != null) {
				tiled_underlay.retile(retile_queue);
				depth = tiled_underlay.primary_depth;
			}

			if (tiled_overlay != null) {
				tiled_overlay.retile(retile_queue);
				depth = tiled_overlay.primary_depth;
			}

			SceneController.instance.display_depth = depth;
		}

		/// <summary>
		/// was_404 is always false when test tiles are used.
		/// </summary>
		public static UIImage FindImage (int source, int level, int x, int y, out bool was_404) {

			was_404 = false;

			if (SceneController.testTiles) {
				return GeoTileCache.GetTestImage (level, x, y, false, "TestTiles");
			}else{
				return GeoTileCache.GetTileImage (source, level, x, y, false, out was_404);
			}

		}
	}

	public class OvSimpleEarth {

		public GLMesh mesh;
		public string filename = "earth.jpg";
		public bool mercator = false;
		public LLPointD top_left = new LLPointD(90, -180);
		public LLPointD bot_right = new LLPointD(-90, 180);

		public OvSimpleEarth () { 

			mesh = new GLMesh();
			mesh.type = MeshType.SIMPLE_EARTH;
			mesh.gl_type = GL_TYPE.GL_TRIANGLE_STRIP;
			mesh.also_draw_mesh = SceneController.display_triangles;
			mesh.screen_projection = SceneController.screen_projection;
		}

		public void build_mesh (bool test) {
			// Assumes SOURCE_PROJECTION maps 0 to equidistant and 1 to mercator.
			SOURCE_PROJECTION source_projection = (SOURCE_PROJECTION)(mercator ? 1 : 0);

			Meshing.createSurface(mesh, source_projection, mesh.screen_projection, SceneController.MESH_SPAN, SceneController.MESH_TRIANGLE_COUNT, top_left, bot_right, new LLPointD(0,0));
		}

		public void texture_mesh () {
			mesh.texture = new GLTexture (OBLADOR.XImage.FromFile(filename), false);
		}

		/// <summary>
		/// Limits the latitude span to plus or minus max_lat while keeping full longitude.
		/// </summary>
		public void enable_mercator (float max_lat) {
			top_left = new LLPointD(max_lat, -180);
			bot_right = new LLPointD(-max_lat, 180);
			mercator = true;
		}

		public void enable_equidistant (float max_lat) {
			top_left = new LLPointD(max_lat, -180);
			bot_right = new LLPointD(-max_lat, 180);
			mercator = false;
		}

		public void remesh () {
		}
	}
}
