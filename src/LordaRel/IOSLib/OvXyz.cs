/*
 * Draws coordinate axes as white lines from the origin, of length 1.5, 1.2 and 1.02 along X, Y and
 * Z. When view_axes is set, it instead draws two 500-long view-aligned lines along X and negative
 * Y at width 10.
 */
namespace LordaRel.IOSLib
{
	public class OvXyz
	{
		static bool view_axes = false;
		public GLMesh mesh;

		public OvXyz ()
		{
			mesh = new GLMesh ();
			mesh.gl_type = GL_TYPE.GL_LINES;
			mesh.lineColor = new OpenTK.Vector4 (1.0f, 1.0f, 1.0f, 1.0f);
			mesh.lineWidth = 2;
			mesh.tag = 125;
			if (view_axes)
				mesh.view_aligned = true;
		}

		public void build_mesh (bool test)
		{
			if (view_axes) {
				mesh.lineWidth = 10;
				Meshing.line_add (mesh, new OpenTK.Vector3d (0, 0, 0), new OpenTK.Vector3d (500, 0, 0));    // X
				Meshing.line_add (mesh, new OpenTK.Vector3d (0, 0, 0), new OpenTK.Vector3d (0, -500, 0));    // Y
			} else {
				Meshing.line_add (mesh, new OpenTK.Vector3d (0, 0, 0), new OpenTK.Vector3d (1.5, 0, 0));    // X
				Meshing.line_add (mesh, new OpenTK.Vector3d (0, 0, 0), new OpenTK.Vector3d (0, 1.2, 0));    // Y
				Meshing.line_add (mesh, new OpenTK.Vector3d (0, 0, 0), new OpenTK.Vector3d (0, 0, 1.02));    // Z
			}
		}
	}
}
