/*
 * Lets the user toggle level-8 tiles in and out of a selection and keeps the overlay and size
 * totals in step. StaticTilePicked forwards to TilePicked, which adds a tile with its cached byte
 * and file counts and six outline segments, or removes it if it is already present. Either way,
 * the whole dictionary goes to GeoPickView for a redraw, and the summed sizes go to
 * GeoPickNative's labels. Those labels exist only while the selection UI is shown.
 */
using System;
using System.Collections.Generic;

using OpenTK;

using CoreGraphics;
using Foundation;
using UIKit;

using OBLADOR;

namespace LordaRel.IOSLib
{
	public class GeoPickController {
		public GeoPickView view;
		public GeoPickNative native;
		/// <summary>
		/// Created by UpdateView; StaticTilePicked does nothing while this is null.
		/// </summary>
		public static GeoPickController instance = null;

		Background bg;

		public GLMesh line_mesh;
		
		public GeoPickController() {
			bg = Background.instance;
			view = new GeoPickView(bg, this);
			SceneController.instance.view.cursor_layer.AddSubview(view);
			view.UserInteractionEnabled = true;

			native = new GeoPickNative (this);

			tiles = new Dictionary<string, tile> ();
		}



		/// <summary>
		/// Converts both lat/lon ends to 3D points once, so the view can draw them without
		/// converting again.
		/// </summary>
		private segment CreateSegment(LLPointD p1, LLPointD p2) {
			segment segment = new segment () {
				p1 = Meshing.ll_to_xyz (p1),
				p2 = Meshing.ll_to_xyz (p2)
			};
			return segment;
		}

		private Dictionary<string, tile> tiles;

		public static void StaticTilePicked(int level, int x, int y) {
			if (instance == null) {}
			else instance.TilePicked (level, x, y);
		}

		public void TilePicked(int level, int x, int y) {
			// Joins level, x and y with underscores; for example, level 8, x 3, y 5 gives "8_3_5".
			string key = String.Format ("{0}_{1}_{2}", level, x, y);

			// Picking a tile that is already selected deselects it.
			if (tiles.ContainsKey (key)) {
				tiles.Remove (key);
				Console.WriteLine ("GEOPICK Tile removed {0}", key);
			} else {
				tile t = new tile ();
				t.x = x;
				t.y = y;
				// Six segments: the four edges of the tile plus its two diagonals.
				t.segments = new segment[6];
		
				GeoTileCache.index_size size = GeoTileCache.get_L8_index_size (1, ( uint)level, ( uint) x, ( uint)y);

				t.bytes = size.bytes;
				t.files = size.files;

				// Builds a level-8 chart tile only to read its top-left and bottom-right lat/lon
				// corners.
				TiledEarthMesh te = new TiledEarthMesh (MeshType.CHART_TILE);
				te.init_tile (8, x, y);
				LLPointD p1 = new LLPointD (te.top_left.lat, te.top_left.lon);
				LLPointD p2 = new LLPointD (te.top_left.lat, te.bot_right.lon);
				LLPointD p3 = new LLPointD (te.bot_right.lat, te.top_left.lon);
				LLPointD p4 = new LLPointD (te.bot_right.lat, te.bot_right.lon);
				// p1 is top-left, p2 top-right, p4 bottom-right and p3 bottom-left, so the edges
				// run round the tile and then p1–p4 and p3–p2 cross as an X.
				t.segments [0] = CreateSegment (p1, p2);
				t.segments [1] = CreateSegment (p2, p4);
				t.segments [2] = CreateSegment (p4, p3);
				t.segments [3] = CreateSegment (p3, p1);
				t.segments [4] = CreateSegment (p1, p4);
				t.segments [5] = CreateSegment (p3, p2);



				tiles.Add (key, t);
				Console.WriteLine ("GEOPICK Tile added {0}", key);
			}

			// The view rebuilds its whole line mesh from every selected tile, not just the one
			// toggled.
			view.set_all_tiles (ref tiles);
			// Totals are recomputed over all remaining tiles, so a removal lowers them too.
			ulong size_sum = 0;
			ulong file_sum = 0;
			foreach (string t in tiles.Keys) {
				tile ti = tiles [t];
				size_sum += ti.bytes;
				file_sum += ti.files;
			}
			native.update_sizes (size_sum, file_sum);
		}

		public static void UpdateView() {
			if (instance == null) {
				instance = new GeoPickController ();
			}
			instance.UpdateViewPrivate ();
		}

		public void UpdateViewPrivate() {
			// When selection mode is off, the chrome is shown; otherwise it is removed and the
			// picked tiles and their overlay are dropped.
			if (!SceneController.selection_mode) {
				native.show_selection_mode (SceneVC.instance.View);
			} else {
				native.hide_selection_mode ();
				view.tiles_reset ();
				tiles.Clear ();
			}
		}

		public struct segment {
			public Vector3d p1;
			public Vector3d p2;
		}

		public struct tile {
			public int x;
			public int y;
			public segment[] segments;

			public ulong bytes;
			public ulong files;
		}
	}
}
