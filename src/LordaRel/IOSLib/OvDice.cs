/*
 * Builds a solid as 20 separate triangles with a texture point per corner, or in line-only mode
 * draws the same points as one white line strip with no texture. Geometry is not indexed: each
 * face lists its own three corners, because a point shared by several faces can sit at different
 * places in the image. build_mesh appends vertices and texture points to the mesh and sets
 * vertexCount, and texture_mesh attaches the image separately. This class neither uploads the mesh
 * nor adds it to a scene.
 */
using OpenTK;

namespace LordaRel.IOSLib
{
	public class OvDice
	{
		public GLMesh mesh;
		/// <summary>
		/// When true, build_mesh adds no texture points and texture_mesh attaches no image.
		/// </summary>
		public bool line_only = false;

		/// <summary>
		/// Filled triangles: every three consecutive vertices form one face.
		/// </summary>
		public OvDice ()
		{
			mesh = new GLMesh ();
			mesh.gl_type = GL_TYPE.GL_TRIANGLES;
			mesh.use_indices = false;
		}

		public OvDice (bool line_only)
		{
			this.line_only = line_only;

			mesh = new GLMesh ();
			mesh.gl_type = GL_TYPE.GL_TRIANGLES;
			mesh.use_indices = false;

			// A line strip joins all 60 points in list order: two edges of each face, then a jump
			// to the next face's first corner.
			if (line_only) {
				mesh.gl_type = GL_TYPE.GL_LINE_STRIP;
				mesh.lineColor = new Vector4 (1.0f, 1.0f, 1.0f, 1.0f);
			}
		}

		/// <summary>
		/// Texture points are added after the vertices and line up one-to-one with them, so texpts
		/// index i belongs to vertices index i.
		/// </summary>
		public void build_mesh (bool test)
		{
			setup_vertices ();
			setup_texture ();
		}

		/// <summary>
		/// In line-only mode nothing is attached.
		/// </summary>
		public void texture_mesh ()
		{
			if (line_only)
				return;

			mesh.texture = new GLTexture ("dice.png");
		}

		/// <summary>
		/// Appends 60 points, 20 triangles, to mesh.vertices rather than replacing them, so a
		/// second call leaves 120 points. Each point has length 1, e.g. 0.2764² + 0.8506² + 0.4472²
		/// ≈ 0.0764 + 0.7236 + 0.2000 = 1.0. There are 12 distinct points: poles at Z = −1 and Z =
		/// 1, and two rings of five at Z ≈ −0.447 and Z ≈ 0.447.
		/// </summary>
		private void setup_vertices ()
		{
			var q = mesh.vertices;

			// The first five faces surround the Z = −1 pole, which is the middle corner of each
			// triple, with two neighbouring lower-ring points around it.
			q.Add (new Vector3d{ X = -0.27638500928878784, Y = -0.8506399989128113, Z = -0.4472149908542633 });
			q.Add (new Vector3d{ X = 0, Y = 0, Z = -1 });
			q.Add (new Vector3d{ X = 0.7235999703407288, Y = -0.5257200002670288, Z = -0.4472149908542633 });

			q.Add (new Vector3d{ X = 0.7235999703407288, Y = -0.5257200002670288, Z = -0.4472149908542633 });
			q.Add (new Vector3d{ X = 0, Y = 0, Z = -1 });
			q.Add (new Vector3d{ X = 0.7235999703407288, Y = 0.5257200002670288, Z = -0.4472149908542633 });

			q.Add (new Vector3d{ X = -0.8944249749183655, Y = 0, Z = -0.4472149908542633 });
			q.Add (new Vector3d{ X = 0, Y = 0, Z = -1 });
			q.Add (new Vector3d{ X = -0.27638500928878784, Y = -0.8506399989128113, Z = -0.4472149908542633 });

			q.Add (new Vector3d{ X = -0.27638500928878784, Y = 0.8506399989128113, Z = -0.4472149908542633 });
			q.Add (new Vector3d{ X = 0, Y = 0, Z = -1 });
			q.Add (new Vector3d{ X = -0.8944249749183655, Y = 0, Z = -0.4472149908542633 });

			q.Add (new Vector3d{ X = 0.7235999703407288, Y = 0.5257200002670288, Z = -0.4472149908542633 });
			q.Add (new Vector3d{ X = 0, Y = 0, Z = -1 });
			q.Add (new Vector3d{ X = -0.27638500928878784, Y = 0.8506399989128113, Z = -0.4472149908542633 });

			// Faces six to ten each join two neighbouring lower-ring points to one upper-ring
			// point.
			q.Add (new Vector3d{ X = 0.7235999703407288, Y = -0.5257200002670288, Z = -0.4472149908542633 });
			q.Add (new Vector3d{ X = 0.7235999703407288, Y = 0.5257200002670288, Z = -0.4472149908542633 });
			q.Add (new Vector3d{ X = 0.8944249749183655, Y = 0, Z = 0.4472149908542633 });

			q.Add (new Vector3d{ X = -0.27638500928878784, Y = -0.8506399989128113, Z = -0.4472149908542633 });
			q.Add (new Vector3d{ X = 0.7235999703407288, Y = -0.5257200002670288, Z = -0.4472149908542633 });
			q.Add (new Vector3d{ X = 0.27638500928878784, Y = -0.8506399989128113, Z = 0.4472149908542633 });

			q.Add (new Vector3d{ X = -0.8944249749183655, Y = 0, Z = -0.4472149908542633 });
			q.Add (new Vector3d{ X = -0.27638500928878784, Y = -0.8506399989128113, Z = -0.4472149908542633 });
			q.Add (new Vector3d{ X = -0.7235999703407288, Y = -0.5257200002670288, Z = 0.4472149908542633 });

			q.Add (new Vector3d{ X = -0.27638500928878784, Y = 0.8506399989128113, Z = -0.4472149908542633 });
			q.Add (new Vector3d{ X = -0.8944249749183655, Y = 0, Z = -0.4472149908542633 });
			q.Add (new Vector3d{ X = -0.7235999703407288, Y = 0.5257200002670288, Z = 0.4472149908542633 });

			q.Add (new Vector3d{ X = 0.7235999703407288, Y = 0.5257200002670288, Z = -0.4472149908542633 });
			q.Add (new Vector3d{ X = -0.27638500928878784, Y = 0.8506399989128113, Z = -0.4472149908542633 });
			q.Add (new Vector3d{ X = 0.27638500928878784, Y = 0.8506399989128113, Z = 0.4472149908542633 });

			// Faces eleven to fifteen reverse that: two neighbouring upper-ring points and one
			// lower-ring point.
			q.Add (new Vector3d{ X = 0.8944249749183655, Y = 0, Z = 0.4472149908542633 });
			q.Add (new Vector3d{ X = 0.27638500928878784, Y = -0.8506399989128113, Z = 0.4472149908542633 });
			q.Add (new Vector3d{ X = 0.7235999703407288, Y = -0.5257200002670288, Z = -0.4472149908542633 });

			q.Add (new Vector3d{ X = 0.27638500928878784, Y = -0.8506399989128113, Z = 0.4472149908542633 });
			q.Add (new Vector3d{ X = -0.7235999703407288, Y = -0.5257200002670288, Z = 0.4472149908542633 });
			q.Add (new Vector3d{ X = -0.27638500928878784, Y = -0.8506399989128113, Z = -0.4472149908542633 });

			q.Add (new Vector3d{ X = -0.7235999703407288, Y = -0.5257200002670288, Z = 0.4472149908542633 });
			q.Add (new Vector3d{ X = -0.7235999703407288, Y = 0.5257200002670288, Z = 0.4472149908542633 });
			q.Add (new Vector3d{ X = -0.8944249749183655, Y = 0, Z = -0.4472149908542633 });

			q.Add (new Vector3d{ X = -0.7235999703407288, Y = 0.5257200002670288, Z = 0.4472149908542633 });
			q.Add (new Vector3d{ X = 0.27638500928878784, Y = 0.8506399989128113, Z = 0.4472149908542633 });
			q.Add (new Vector3d{ X = -0.27638500928878784, Y = 0.8506399989128113, Z = -0.4472149908542633 });

			q.Add (new Vector3d{ X = 0.27638500928878784, Y = 0.8506399989128113, Z = 0.4472149908542633 });
			q.Add (new Vector3d{ X = 0.8944249749183655, Y = 0, Z = 0.4472149908542633 });
			q.Add (new Vector3d{ X = 0.7235999703407288, Y = 0.5257200002670288, Z = -0.4472149908542633 });

			// The last five faces close the shape around the Z = 1 pole, which is the third corner
			// of each triple.
			q.Add (new Vector3d{ X = 0.27638500928878784, Y = -0.8506399989128113, Z = 0.4472149908542633 });
			q.Add (new Vector3d{ X = 0.8944249749183655, Y = 0, Z = 0.4472149908542633 });
			q.Add (new Vector3d{ X = 0, Y = 0, Z = 1 });

			q.Add (new Vector3d{ X = -0.7235999703407288, Y = -0.5257200002670288, Z = 0.4472149908542633 });
			q.Add (new Vector3d{ X = 0.27638500928878784, Y = -0.8506399989128113, Z = 0.4472149908542633 });
			q.Add (new Vector3d{ X = 0, Y = 0, Z = 1 });

			q.Add (new Vector3d{ X = -0.7235999703407288, Y = 0.5257200002670288, Z = 0.4472149908542633 });
			q.Add (new Vector3d{ X = -0.7235999703407288, Y = -0.5257200002670288, Z = 0.4472149908542633 });
			q.Add (new Vector3d{ X = 0, Y = 0, Z = 1 });

			q.Add (new Vector3d{ X = 0.27638500928878784, Y = 0.8506399989128113, Z = 0.4472149908542633 });
			q.Add (new Vector3d{ X = -0.7235999703407288, Y = 0.5257200002670288, Z = 0.4472149908542633 });
			q.Add (new Vector3d{ X = 0, Y = 0, Z = 1 });

			q.Add (new Vector3d{ X = 0.8944249749183655, Y = 0, Z = 0.4472149908542633 });
			q.Add (new Vector3d{ X = 0.27638500928878784, Y = 0.8506399989128113, Z = 0.4472149908542633 });
			q.Add (new Vector3d{ X = 0, Y = 0, Z = 1 });

			// Taken from the whole list, so it includes any points left by earlier calls.
			mesh.vertexCount = q.Count;
		}

		/// <summary>
		/// In line-only mode nothing is added, so texpts keeps its earlier length while vertices
		/// gain 60 points.
		/// </summary>
		private void setup_texture ()
		{
			if (line_only)
				return;

			// 60 points in 0..1 texture space, one per vertex in the same order, so triple k here
			// maps onto face k above.
			var t = mesh.texpts;

			// Faces one and two share the edge from the Z = −1 pole to (0.7236, −0.5257, −0.4472).
			// Both give those corners the same texture points, (0.914415, 0.532311) and (0.722181,
			// 0.67198), so the image carries on across that edge.
			t.Add (new Vector2 (0.648752f, 0.445995f));
			t.Add (new Vector2 (0.914415f, 0.532311f));
			t.Add (new Vector2 (0.722181f, 0.67198f));

			t.Add (new Vector2 (0.722181f, 0.67198f));
			t.Add (new Vector2 (0.914415f, 0.532311f));
			t.Add (new Vector2 (0.914415f, 0.811645f));

			// Face three gives the Z = −1 pole the point (0.254949, 0.442518), not face one's
			// (0.914415, 0.532311), which is why faces keep their own copies of shared corners.
			t.Add (new Vector2 (0.254949f, 0.204901f));
			t.Add (new Vector2 (0.254949f, 0.442518f));
			t.Add (new Vector2 (0.028963f, 0.278329f));

			t.Add (new Vector2 (0.480936f, 0.278329f));
			t.Add (new Vector2 (0.254949f, 0.442518f));
			t.Add (new Vector2 (0.254949f, 0.204901f));

			t.Add (new Vector2 (0.838115f, 0.247091f));
			t.Add (new Vector2 (0.713611f, 0.462739f));
			t.Add (new Vector2 (0.589108f, 0.247091f));

			t.Add (new Vector2 (0.722181f, 0.67198f));
			t.Add (new Vector2 (0.914415f, 0.811645f));
			t.Add (new Vector2 (0.648752f, 0.897968f));

			t.Add (new Vector2 (0.648752f, 0.445995f));
			t.Add (new Vector2 (0.722181f, 0.67198f));
			t.Add (new Vector2 (0.484562f, 0.671981f));

			t.Add (new Vector2 (0.254949f, 0.204901f));
			t.Add (new Vector2 (0.028963f, 0.278329f));
			t.Add (new Vector2 (0.115283f, 0.012663f));

			t.Add (new Vector2 (0.480936f, 0.278329f));
			t.Add (new Vector2 (0.254949f, 0.204901f));
			t.Add (new Vector2 (0.394615f, 0.012663f));

			t.Add (new Vector2 (0.838115f, 0.247091f));
			t.Add (new Vector2 (0.589108f, 0.247091f));
			t.Add (new Vector2 (0.713609f, 0.031441f));

			t.Add (new Vector2 (0.648752f, 0.897968f));
			t.Add (new Vector2 (0.484562f, 0.671981f));
			t.Add (new Vector2 (0.722181f, 0.67198f));

			t.Add (new Vector2 (0.644386f, 0.947134f));
			t.Add (new Vector2 (0.39638f, 0.969437f));
			t.Add (new Vector2 (0.501069f, 0.743502f));

			t.Add (new Vector2 (0.115283f, 0.012663f));
			t.Add (new Vector2 (0.394615f, 0.012663f));
			t.Add (new Vector2 (0.254949f, 0.204901f));

			t.Add (new Vector2 (0.464602f, 0.031442f));
			t.Add (new Vector2 (0.713609f, 0.031441f));
			t.Add (new Vector2 (0.589108f, 0.247091f));

			t.Add (new Vector2 (0.713609f, 0.031441f));
			t.Add (new Vector2 (0.962618f, 0.031441f));
			t.Add (new Vector2 (0.838115f, 0.247091f));

			// Each of the five faces around the Z = 1 pole puts the pole at (0.254949, 0.686495),
			// so that fan forms one unbroken patch of the image.
			t.Add (new Vector2 (0.028963f, 0.613069f));
			t.Add (new Vector2 (0.254949f, 0.448877f));
			t.Add (new Vector2 (0.254949f, 0.686495f));

			t.Add (new Vector2 (0.115283f, 0.87873f));
			t.Add (new Vector2 (0.028963f, 0.613069f));
			t.Add (new Vector2 (0.254949f, 0.686495f));

			t.Add (new Vector2 (0.394615f, 0.87873f));
			t.Add (new Vector2 (0.115283f, 0.87873f));
			t.Add (new Vector2 (0.254949f, 0.686495f));

			t.Add (new Vector2 (0.480935f, 0.613069f));
			t.Add (new Vector2 (0.394615f, 0.87873f));
			t.Add (new Vector2 (0.254949f, 0.686495f));

			t.Add (new Vector2 (0.254949f, 0.448877f));
			t.Add (new Vector2 (0.480935f, 0.613069f));
			t.Add (new Vector2 (0.254949f, 0.686495f));
		}
	}
}
