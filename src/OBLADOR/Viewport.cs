/*
 * Declares an empty Viewport2 and a GLMesh2 whose Instance property creates one shared object on
 * first access.
 */
using CoreGraphics;
using OpenTK;

namespace OBLADOR
{
	public class Viewport2
	{
	public Viewport2() {}
	}
}

namespace OBLADOR
{
	public class GLMesh2
	{
	private static GLMesh2 instance;

	public
	GLMesh2() {}

	public static GLMesh2
	Instance { get {
	if (instance == null) {
		instance = new GLMesh2();
		}
	return instance;
		}
	}
	//===

	public void render() {}
	} //end of class GLMesh2
}
