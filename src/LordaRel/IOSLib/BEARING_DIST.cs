/*
 * Pairs a bearing with a distance, both held as single-precision floats.
 */
namespace LordaRel.IOSLib
{
	public struct BEARING_DIST {
		public float bearing;
		public float dist;
	}
}
