/*
 * One texture coordinate pair, held as float S and T.
 */
namespace LordaRel.IOSLib
{
	public struct TextureCoord {
		public float S;
		public float T;
	}
}
