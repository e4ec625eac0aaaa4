/*
 * Draws the picked tiles' outlines as a single red line mesh in the map view. set_all_tiles first
 * drops any earlier mesh through tiles_reset, then builds a fresh mesh from every tile's segments
 * and adds it as a drawable. tiles_reset on its own clears the overlay. HitTest converts the
 * touched lat/lon to 3D and returns this view only when touch_hit reports a hit.
 */
using System.Collections.Generic;

using OpenTK;

using CoreGraphics;
using Foundation;
using UIKit;

using OBLADOR;

namespace LordaRel.IOSLib
{
	public class GeoPickView : MView
	{
		Background bg;

		GeoPickController controller;
		public GLMesh line_mesh;

		MTapGesture g1;

		public GeoPickView(Background bg, GeoPickController controller) {
			this.bg = bg;
			this.controller = controller;

			SelfNoEventMatch = true;
		}

		public override void Visit(List<GLMesh> draw_list) {
			base.Visit (draw_list);
		}

		public void tiles_reset() {
			if (line_mesh == null) {
				return;
			}

			// Clears the field before removing the drawable, so a second reset returns early.
			GLMesh old_circles = line_mesh;
			line_mesh = null;
			RemoveDrawable (old_circles);
		}

		public void set_all_tiles(ref Dictionary<string, GeoPickController.tile> tiles) {

			tiles_reset ();


			GLMesh cylinder_mesh = Meshing.line_mesh ();
			// GL_LINES draws each consecutive pair of vertices as its own segment, so the tile
			// outlines need not join up.
			cylinder_mesh.gl_type = GL_TYPE.GL_LINES;
			cylinder_mesh.lineColor = new Vector4 (1, 0, 0, 1);
			cylinder_mesh.lineWidth = 2;
			cylinder_mesh.use_indices = false;
			line_mesh = cylinder_mesh;

			foreach (string key in tiles.Keys) {
				GeoPickController.tile tile = tiles [key];
				foreach (GeoPickController.segment segment in tile.segments) {
					Meshing.line_add_simple (line_mesh, segment.p1, segment.p2);
				}
			}
			AddDrawable (line_mesh);
		}


		public override MView HitTest (CGPoint pt2D, LLPointD ptLL, double timestamp) {
			// Declines the touch when user interaction is off or when ObjectInteractionEnabled is
			// set.
			if (!UserInteractionEnabled || ObjectInteractionEnabled) return null;

			Log.imsg ("GEOPICK TEST: {0}", ptLL);

			if (touch_hit (Meshing.ll_to_xyz (ptLL))) {
				return this;
			}
			return null;
		}

		public bool touch_hit(Vector3d loc) {
			bool did_hit = false;

			return did_hit;
		}
	}
}
