/*
 * Builds a view-aligned mesh of fourteen points at radius range_2d around the origin in the Z=0
 * plane. The constructor sets line_only's default path, making the GLMesh a white line strip, and
 * build_mesh then appends the vertices; the texture steps return at once while line_only holds.
 */
using System;
using UIKit;
namespace LordaRel.IOSLib
{
using OBLADOR;
using OpenTK;
using CoreAnimation;
using System.Collections.Generic;

	public class
OvCircle
{
	public GLMesh mesh;
	public bool line_only = true;
	public float range_2d = 44f;


	public
	OvCircle()
	{
	mesh = new GLMesh();
	mesh.gl_type = GL_TYPE.GL_TRIANGLES;
	mesh.use_indices = false;
	mesh.view_aligned = true;
	if (line_only) {
		mesh.gl_type = GL_TYPE.GL_LINE_STRIP;
		mesh.lineColor = new Vector4( 1,1,1,1 );
		}
	mesh.layer_Bounds = new CoreGraphics.CGRect(
		0,0,1,1);
	}
	public void
	build_mesh( bool test )
	{
	setup_vertices();
	setup_texture();
	return;
	}
	public void
	texture_mesh()
	{
	if (line_only)
		return;
	}
	//===
	void
	setup_vertices()
	{
	float d = 1;
	float r_2d = range_2d;
	float r_3d = d * r_2d;
	// r is r_3d divided by √2, so (r, r) lies on the circle at 45 degrees; with range_2d = 44 and
	// d = 1, r ≈ 31.11.
	float r = (float) Math.Sqrt( r_3d*r_3d/2 );
	float z = 0;
	List<Vector3d> vertices = mesh.vertices;

	vertices.Add( new Vector3d{ X = 0, Y = r_3d, Z = z } );
	vertices.Add( new Vector3d{ X = r, Y = r, Z = z } );
	vertices.Add( new Vector3d{ X = r_3d, Y = 0, Z = z } );

	vertices.Add( new Vector3d{ X = r, Y = -r, Z = z } );
	vertices.Add( new Vector3d{ X = 0, Y = -r_3d, Z = z } );
	vertices.Add( new Vector3d{ X = -r, Y = -r, Z = z } );

	vertices.Add( new Vector3d{ X = -r_3d, Y = 0, Z = z } );
	vertices.Add( new Vector3d{ X = -r, Y = r, Z = z } );
	vertices.Add( new Vector3d{ X = 0, Y = r_3d, Z = z } );

	// The first nine points close an octagon; the strip then continues through these five, which
	// add the diagonals (r,r) to (-r,-r) and (-r,r) to (r,-r).
	vertices.Add( new Vector3d{ X = r, Y = r, Z = z } );
	vertices.Add( new Vector3d{ X = -r, Y = -r, Z = z } );
	vertices.Add( new Vector3d{ X = -r_3d, Y = 0, Z = z } );

	vertices.Add( new Vector3d{ X = -r, Y = r, Z = z } );
	vertices.Add( new Vector3d{ X = r, Y = -r, Z = z } );

	mesh.vertexCount = vertices.Count;
	return;
	}
	void
	setup_texture()
	{
	if (line_only)
		return;
	}
} //end of class OvCircle
}
