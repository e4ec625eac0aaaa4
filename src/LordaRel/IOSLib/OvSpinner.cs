/*
 * Holds a GLMesh field that the empty constructor leaves null.
 */
namespace LordaRel.IOSLib
{
	public class OvSpinner
	{
		public GLMesh mesh;

		public OvSpinner ()
		{
		}
	}
}
