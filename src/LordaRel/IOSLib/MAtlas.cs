using System.Collections.Generic;
using OpenTK;
using UIKit;
using OBLADOR;

namespace LordaRel.IOSLib
{
	/// <summary>
	/// Batches many meshes into one: their images go into a TexAtlas, their texture coordinates are
	/// mapped into the image's cell, and their strips are joined (as Meshing.add_indices does) into
	/// one mesh that draws in a single call. The sprite atlas (no arguments) draws like
	/// Meshing.sprite_mesh; the tile atlas takes the texture size and the most vertices and indices.
	/// </summary>
	public class MAtlas : GLAtlas
	{
		TexAtlas atlas;
		GLMesh mesh;
		int max_vertices, max_indices;

		public MAtlas () : this (Meshing.sprite_mesh (), 1024, 10000, 10000)
		{
		}

		public MAtlas (int size, int max_vertices, int max_indices) : this (new GLMesh (), size, max_vertices, max_indices)
		{
			mesh.gl_type = GL_TYPE.GL_TRIANGLE_STRIP;
			mesh.disable_depth = true;
		}

		MAtlas (GLMesh mesh, int size, int max_vertices, int max_indices)
		{
			this.mesh = mesh;
			atlas = new TexAtlas (size);
			this.max_vertices = max_vertices;
			this.max_indices = max_indices;
		}

		public void set_unrotate (bool unrotate)
		{
			mesh.unrotate = unrotate;
		}

		public void add_tile (TiledEarthMesh tile)
		{
			add (tile, tile.atlas_tiler_img, "earth tile");
		}

		public void add_tile (TiledChartMesh tile)
		{
			add (tile, tile.atlas_tiler_img, "chart tile");
		}

		public void add_sprite (GLMesh sprite, sprite_image si, string name, ref MAtlasEntry entry)
		{
			int first = mesh.vertices.Count;
			AtlasCoord coord = add (sprite, si.image, name);
			if (coord == null)
				return;
			entry.first_vertex = first;
			entry.vertex_count = sprite.vertices.Count;
			entry.coord = coord;
		}

		AtlasCoord add (GLMesh src, UIImage image, string name)
		{
			if (image == null)
				return null;
			int base_vtx = mesh.vertices.Count;
			if (base_vtx + src.vertices.Count > max_vertices || mesh.indices.Count + src.indices.Count + 2 > max_indices) {
				Log.imsg ("MAtlas full [{0}]", name);
				return null;
			}
			AtlasCoord coord = atlas.add_image (image);
			if (coord == null) {
				Log.imsg ("MAtlas texture full [{0}]", name);
				return null;
			}
			if (mesh.texture == null)
				mesh.texture = new GLTexture (atlas);

			for (int i = 0; i < src.vertices.Count; i++) {
				mesh.vertices.Add (src.vertices [i]);
				Vector2 t = i < src.texpts.Count ? src.texpts [i] : Vector2.Zero;
				mesh.texpts.Add (new Vector2 ((float)(coord.offset.X + coord.size.Width * t.X), (float)(coord.offset.Y + coord.size.Height * t.Y)));
				mesh.offsets.Add (i < src.offsets.Count ? src.offsets [i] : Vector3.Zero);
			}
			// zero-area triangles join this strip to the one before
			if (mesh.indices.Count > 0 && src.indices.Count > 0) {
				mesh.indices.Add (mesh.indices [mesh.indices.Count - 1]);
				mesh.indices.Add ((uint)base_vtx + src.indices [0]);
			}
			foreach (uint idx in src.indices)
				mesh.indices.Add ((uint)base_vtx + idx);
			src.matlas_really = this;
			mesh.mesh_dirty = true;
			return coord;
		}

		// on the render thread: uploads what was added, and hands the mesh to the draw list
		public void draw_visit (List<GLMesh> draw_list)
		{
			if (mesh.vertices.Count == 0)
				return;
			mesh.mesh_upload (false);
			if (mesh.viewport == null)
				mesh.viewport = new Viewport ();
			Animator.instance.apply_viewport_animation (mesh.viewport, mesh);
			draw_list.Add (mesh);
		}
	}
}
