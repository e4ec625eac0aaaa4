/*
 * Splits a linear offset into column and row of an eight-wide grid; 19 gives (3, 2).
 */
using OBLADOR;

namespace LordaRel.IOSLib {
	public class OffsetCoord {
		public int X, Y;

		public OffsetCoord(int offset) {
			X = offset % 8;
			Y = offset/8;
		}
	}
}
