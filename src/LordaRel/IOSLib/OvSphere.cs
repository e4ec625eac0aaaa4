/*
 * Builds a fixed closed mesh of twenty triangles, stored as sixty separate vertices with no index
 * buffer, plus one texture coordinate per vertex when textured. The constructor chooses drawing as
 * triangles or, when line_only is set, as a white line strip through the same vertices. build_mesh
 * appends the vertices and then the texture coordinates, while texture_mesh loads the image
 * separately; both texture steps do nothing in line-only mode, so the coordinate list stays empty
 * there. Nothing here clears the lists, so each build_mesh call appends another full set.
 */
using UIKit;
namespace LordaRel.IOSLib
{
using OBLADOR;
using OpenTK;
using CoreAnimation;
using System.Collections.Generic;

	public class
OvSphere
{
	public GLMesh mesh;
	/// <summary>
	/// Set only from the constructor argument; changing it later does not change gl_type, which the
	/// constructor has already chosen.
	/// </summary>
	public bool line_only = false;


	public
	OvSphere( bool line_only )
	{
	this.line_only = line_only;
	mesh = new GLMesh();
	mesh.gl_type = GL_TYPE.GL_TRIANGLES;
	// Without indices every three consecutive vertices form one triangle, which is why shared
	// corners are repeated in setup_vertices.
	mesh.use_indices = false;
	if (line_only) {
		// A line strip joins all sixty points in order, so the outline also draws the segments
		// linking the end of one triangle to the start of the next.
		mesh.gl_type = GL_TYPE.GL_LINE_STRIP;
		mesh.lineColor = new Vector4( 1,1,1,1 );
		}
	}
	public void
	build_mesh( bool test )
	{
	// Vertices go in before texture coordinates; the two lists are paired by index later, not
	// checked here.
	setup_vertices();
	setup_texture();
	return;
	}
	/// <summary>
	/// build_mesh does not load the image, so this must also be called for the textured sphere to
	/// show its picture.
	/// </summary>
	public void
	texture_mesh()
	{
	if (line_only)
		return;
	mesh.texture = new GLTexture( "dice.png" );
	return;
	}
	//===
	void
	setup_vertices()
	{
	// Every corner lies at distance 1 from the origin, e.g. 0.7236² + 0.5257² + 0.4472² ≈ 0.5236 +
	// 0.2764 + 0.2 = 1.0.
	List<Vector3d> vertices = mesh.vertices;
	// The first five triangles all have (0,0,-1) as their middle corner, forming a cap around the
	// bottom pole from five corners on the ring at Z ≈ -0.447.
	vertices.Add( new Vector3d{ X = -0.27638500928878784, Y = -0.8506399989128113, Z = -0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0, Y = 0, Z = -1 } );
	vertices.Add( new Vector3d{ X = 0.7235999703407288, Y = -0.5257200002670288, Z = -0.4472149908542633 } );

	vertices.Add( new Vector3d{ X = 0.7235999703407288, Y = -0.5257200002670288, Z = -0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0, Y = 0, Z = -1 } );
	vertices.Add( new Vector3d{ X = 0.7235999703407288, Y = 0.5257200002670288, Z = -0.4472149908542633 } );

	vertices.Add( new Vector3d{ X = -0.8944249749183655, Y = 0, Z = -0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0, Y = 0, Z = -1 } );
	vertices.Add( new Vector3d{ X = -0.27638500928878784, Y = -0.8506399989128113, Z = -0.4472149908542633 } );

	vertices.Add( new Vector3d{ X = -0.27638500928878784, Y = 0.8506399989128113, Z = -0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0, Y = 0, Z = -1 } );
	vertices.Add( new Vector3d{ X = -0.8944249749183655, Y = 0, Z = -0.4472149908542633 } );

	vertices.Add( new Vector3d{ X = 0.7235999703407288, Y = 0.5257200002670288, Z = -0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0, Y = 0, Z = -1 } );
	vertices.Add( new Vector3d{ X = -0.27638500928878784, Y = 0.8506399989128113, Z = -0.4472149908542633 } );

	// The next ten triangles form a band: the first five join two lower-ring corners to one at Z ≈
	// 0.447, the next five the reverse; each upper-ring corner is a lower-ring corner with X and Y
	// negated.
	vertices.Add( new Vector3d{ X = 0.7235999703407288, Y = -0.5257200002670288, Z = -0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0.7235999703407288, Y = 0.5257200002670288, Z = -0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0.8944249749183655, Y = 0, Z = 0.4472149908542633 } );

	vertices.Add( new Vector3d{ X = -0.27638500928878784, Y = -0.8506399989128113, Z = -0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0.7235999703407288, Y = -0.5257200002670288, Z = -0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0.27638500928878784, Y = -0.8506399989128113, Z = 0.4472149908542633 } );

	vertices.Add( new Vector3d{ X = -0.8944249749183655, Y = 0, Z = -0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = -0.27638500928878784, Y = -0.8506399989128113, Z = -0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = -0.7235999703407288, Y = -0.5257200002670288, Z = 0.4472149908542633 } );

	vertices.Add( new Vector3d{ X = -0.27638500928878784, Y = 0.8506399989128113, Z = -0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = -0.8944249749183655, Y = 0, Z = -0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = -0.7235999703407288, Y = 0.5257200002670288, Z = 0.4472149908542633 } );

	vertices.Add( new Vector3d{ X = 0.7235999703407288, Y = 0.5257200002670288, Z = -0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = -0.27638500928878784, Y = 0.8506399989128113, Z = -0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0.27638500928878784, Y = 0.8506399989128113, Z = 0.4472149908542633 } );

	vertices.Add( new Vector3d{ X = 0.8944249749183655, Y = 0, Z = 0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0.27638500928878784, Y = -0.8506399989128113, Z = 0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0.7235999703407288, Y = -0.5257200002670288, Z = -0.4472149908542633 } );

	vertices.Add( new Vector3d{ X = 0.27638500928878784, Y = -0.8506399989128113, Z = 0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = -0.7235999703407288, Y = -0.5257200002670288, Z = 0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = -0.27638500928878784, Y = -0.8506399989128113, Z = -0.4472149908542633 } );

	vertices.Add( new Vector3d{ X = -0.7235999703407288, Y = -0.5257200002670288, Z = 0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = -0.7235999703407288, Y = 0.5257200002670288, Z = 0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = -0.8944249749183655, Y = 0, Z = -0.4472149908542633 } );

	vertices.Add( new Vector3d{ X = -0.7235999703407288, Y = 0.5257200002670288, Z = 0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0.27638500928878784, Y = 0.8506399989128113, Z = 0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = -0.27638500928878784, Y = 0.8506399989128113, Z = -0.4472149908542633 } );

	vertices.Add( new Vector3d{ X = 0.27638500928878784, Y = 0.8506399989128113, Z = 0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0.8944249749183655, Y = 0, Z = 0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0.7235999703407288, Y = 0.5257200002670288, Z = -0.4472149908542633 } );

	// The last five triangles close the top, each ending at (0,0,1) after two corners of the upper
	// ring.
	vertices.Add( new Vector3d{ X = 0.27638500928878784, Y = -0.8506399989128113, Z = 0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0.8944249749183655, Y = 0, Z = 0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0, Y = 0, Z = 1 } );

	vertices.Add( new Vector3d{ X = -0.7235999703407288, Y = -0.5257200002670288, Z = 0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0.27638500928878784, Y = -0.8506399989128113, Z = 0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0, Y = 0, Z = 1 } );

	vertices.Add( new Vector3d{ X = -0.7235999703407288, Y = 0.5257200002670288, Z = 0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = -0.7235999703407288, Y = -0.5257200002670288, Z = 0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0, Y = 0, Z = 1 } );

	vertices.Add( new Vector3d{ X = 0.27638500928878784, Y = 0.8506399989128113, Z = 0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = -0.7235999703407288, Y = 0.5257200002670288, Z = 0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0, Y = 0, Z = 1 } );

	vertices.Add( new Vector3d{ X = 0.8944249749183655, Y = 0, Z = 0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0.27638500928878784, Y = 0.8506399989128113, Z = 0.4472149908542633 } );
	vertices.Add( new Vector3d{ X = 0, Y = 0, Z = 1 } );

	// vertexCount is read from the list after appending, so a second build_mesh call would make it
	// 120.
	mesh.vertexCount = vertices.Count;
	return;
	}
	void
	setup_texture()
	{
	// Returning here leaves texpts empty, so line mode has no per-vertex texture data.
	if (line_only)
		return;
	// texpts[i] pairs with vertices[i], so these twenty groups of three must stay in the same
	// order as the triangles in setup_vertices; reordering one list alone would put the image on
	// the wrong faces.
	List<Vector2> texpts = mesh.texpts;
	// A corner shared by several faces can take different image points in each, e.g. the bottom
	// pole maps to (0.914415, 0.532311) in the first two triangles but to (0.254949, 0.442518) in
	// the third and fourth.
	texpts.Add( new Vector2{ X = 0.648752f, Y = 0.445995f } );
	texpts.Add( new Vector2{ X = 0.914415f, Y = 0.532311f } );
	texpts.Add( new Vector2{ X = 0.722181f, Y = 0.671980f } );

	texpts.Add( new Vector2{ X = 0.722181f, Y = 0.671980f } );
	texpts.Add( new Vector2{ X = 0.914415f, Y = 0.532311f } );
	texpts.Add( new Vector2{ X = 0.914415f, Y = 0.811645f } );

	texpts.Add( new Vector2{ X = 0.254949f, Y = 0.204901f } );
	texpts.Add( new Vector2{ X = 0.254949f, Y = 0.442518f } );
	texpts.Add( new Vector2{ X = 0.028963f, Y = 0.278329f } );

	texpts.Add( new Vector2{ X = 0.480936f, Y = 0.278329f } );
	texpts.Add( new Vector2{ X = 0.254949f, Y = 0.442518f } );
	texpts.Add( new Vector2{ X = 0.254949f, Y = 0.204901f } );

	texpts.Add( new Vector2{ X = 0.838115f, Y = 0.247091f } );
	texpts.Add( new Vector2{ X = 0.713611f, Y = 0.462739f } );
	texpts.Add( new Vector2{ X = 0.589108f, Y = 0.247091f } );

	texpts.Add( new Vector2{ X = 0.722181f, Y = 0.671980f } );
	texpts.Add( new Vector2{ X = 0.914415f, Y = 0.811645f } );
	texpts.Add( new Vector2{ X = 0.648752f, Y = 0.897968f } );

	texpts.Add( new Vector2{ X = 0.648752f, Y = 0.445995f } );
	texpts.Add( new Vector2{ X = 0.722181f, Y = 0.671980f } );
	texpts.Add( new Vector2{ X = 0.484562f, Y = 0.671981f } );

	texpts.Add( new Vector2{ X = 0.254949f, Y = 0.204901f } );
	texpts.Add( new Vector2{ X = 0.028963f, Y = 0.278329f } );
	texpts.Add( new Vector2{ X = 0.115283f, Y = 0.012663f } );

	texpts.Add( new Vector2{ X = 0.480936f, Y = 0.278329f } );
	texpts.Add( new Vector2{ X = 0.254949f, Y = 0.204901f } );
	texpts.Add( new Vector2{ X = 0.394615f, Y = 0.012663f } );

	texpts.Add( new Vector2{ X = 0.838115f, Y = 0.247091f } );
	texpts.Add( new Vector2{ X = 0.589108f, Y = 0.247091f } );
	texpts.Add( new Vector2{ X = 0.713609f, Y = 0.031441f } );

	texpts.Add( new Vector2{ X = 0.648752f, Y = 0.897968f } );
	texpts.Add( new Vector2{ X = 0.484562f, Y = 0.671981f } );
	texpts.Add( new Vector2{ X = 0.722181f, Y = 0.671980f } );

	texpts.Add( new Vector2{ X = 0.644386f, Y = 0.947134f } );
	texpts.Add( new Vector2{ X = 0.396380f, Y = 0.969437f } );
	texpts.Add( new Vector2{ X = 0.501069f, Y = 0.743502f } );

	texpts.Add( new Vector2{ X = 0.115283f, Y = 0.012663f } );
	texpts.Add( new Vector2{ X = 0.394615f, Y = 0.012663f } );
	texpts.Add( new Vector2{ X = 0.254949f, Y = 0.204901f } );

	texpts.Add( new Vector2{ X = 0.464602f, Y = 0.031442f } );
	texpts.Add( new Vector2{ X = 0.713609f, Y = 0.031441f } );
	texpts.Add( new Vector2{ X = 0.589108f, Y = 0.247091f } );

	texpts.Add( new Vector2{ X = 0.713609f, Y = 0.031441f } );
	texpts.Add( new Vector2{ X = 0.962618f, Y = 0.031441f } );
	texpts.Add( new Vector2{ X = 0.838115f, Y = 0.247091f } );

	// The top pole, last in each of the final five triangles, maps to (0.254949, 0.686495) in all
	// five, so the whole top cap meets at one point of the image.
	texpts.Add( new Vector2{ X = 0.028963f, Y = 0.613069f } );
	texpts.Add( new Vector2{ X = 0.254949f, Y = 0.448877f } );
	texpts.Add( new Vector2{ X = 0.254949f, Y = 0.686495f } );

	texpts.Add( new Vector2{ X = 0.115283f, Y = 0.878730f } );
	texpts.Add( new Vector2{ X = 0.028963f, Y = 0.613069f } );
	texpts.Add( new Vector2{ X = 0.254949f, Y = 0.686495f } );

	texpts.Add( new Vector2{ X = 0.394615f, Y = 0.878730f } );
	texpts.Add( new Vector2{ X = 0.115283f, Y = 0.878730f } );
	texpts.Add( new Vector2{ X = 0.254949f, Y = 0.686495f } );

	texpts.Add( new Vector2{ X = 0.480935f, Y = 0.613069f } );
	texpts.Add( new Vector2{ X = 0.394615f, Y = 0.878730f } );
	texpts.Add( new Vector2{ X = 0.254949f, Y = 0.686495f } );

	texpts.Add( new Vector2{ X = 0.254949f, Y = 0.448877f } );
	texpts.Add( new Vector2{ X = 0.480935f, Y = 0.613069f } );
	texpts.Add( new Vector2{ X = 0.254949f, Y = 0.686495f } );
	return;
	}
} //end of class OvSphere
}
