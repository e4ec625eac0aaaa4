/*
 * Mutable holder whose tilt, rotation and zoom the world properties animate.
 */
namespace LordaRel.IOSLib
{
	public class WorldAni
	{
		public float tilt;
		public float rotation;
		public float zoom;
		public float zoom_orig;

		public WorldAni ()
		{
		}
	}
}
