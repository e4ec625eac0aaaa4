namespace LordaRel.IOSLib
{
	/// <summary>
	/// An atlas that holds the GL data of many meshes (see MAtlas); GLMesh.matlas_really names the
	/// one a mesh was packed into.
	/// </summary>
	public class GLAtlas
	{
	}
}
