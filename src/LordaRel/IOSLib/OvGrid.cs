/*
 * Builds a line mesh of latitude and longitude lines and swaps it into the background scene,
 * removing any earlier copy first.
 */
using CoreGraphics;
using Foundation;
using UIKit;
using OpenTK;

namespace LordaRel.IOSLib
{
	public class OvGrid
	{
		Background bg;
		public GLMesh mesh;

		public OvGrid ()
		{
			// Read once here, so Background.instance must exist before the grid is constructed.
			bg = Background.instance;
		}
		void mesh_init ()
		{
			mesh = new GLMesh ();
			mesh.gl_type = GL_TYPE.GL_LINES;
			mesh.type = MeshType.GRID;
			mesh.lineColor = new Vector4 (0.0f, 0.0f, 0.0f, 1.0f);
			mesh.lineWidth = 1;
			mesh.use_indices = true;
			mesh.tag = 124;
		}
		public void build_mesh ()
		{
			var alpha = SceneController.MESH_SPAN;
			var top = 80;
			var bottom = -80;
			var delta = 10;
			int index = 0;
			bool last_index_i;
			bool last_index_j;
			// There are 17 parallels from 80 to −80, sampled every 2 degrees: 181 points each,
			// indices 0 to 3076. Every latitude here is a multiple of 10, so each point joins the
			// point before it.
			for (int latitude = top; latitude >= bottom; latitude -= delta) {
				for (int longitude = -180; longitude <= 180; longitude += 2) {
					if (latitude % 10 == 0) {
						last_index_i = false;
						last_index_j = true;
					} else {
						last_index_i = true;
						last_index_j = true;
					}

					Vector3d my_point1a = Meshing.ll_to_xyz (new LLPointD (latitude, longitude));
					mesh.vertices.Add (my_point1a);
					// Keeps a row's first point from linking to the previous row's last point.
					if (longitude != -180) {
						if (last_index_j) {
							mesh.indices.Add ((uint)(index - 1));
							mesh.indices.Add ((uint)(index));
						}
					}
					index++;

					// alternate indexing between latitude lines, for grid mesh
					if (last_index_i) {
						last_index_j = !last_index_j;
					}
				}
			}

			// Meridian indices continue at 3077: 37 columns of 81 points, 6074 vertices in all.
			for (int longitude = -180; longitude <= 180; longitude += delta) {
				for (int latitude = top; latitude >= bottom; latitude -= 2) {
					if (longitude % 10 == 0) {
						last_index_i = false;
						last_index_j = true;
					} else {
						last_index_i = true;
						last_index_j = true;
					}

					Vector3d my_point1a = Meshing.ll_to_xyz (new LLPointD (latitude, longitude));
					mesh.vertices.Add (my_point1a);
					// Keeps each column's top point from linking to the previous column's bottom.
					if (latitude < top) {
						if (last_index_j) {
							mesh.indices.Add ((uint)(index - 1));
							mesh.indices.Add ((uint)(index));
						}
					}
					index++;

					// alternate indexing between longitude lines, for grid mesh
					if (last_index_i) {
						last_index_j = !last_index_j;
					}
				}
			}
		}
		public void scene_update ()
		{
			// Removing first stops repeated calls from stacking duplicate grids.
			if (mesh != null) {
				bg.scene_change (new RemDrawableReq (mesh));
				mesh = null;
			}

			mesh_init ();
			build_mesh ();
			mesh.mesh_upload ();
			bg.scene_change (new AddDrawableReq (mesh));
		}
	}
}
