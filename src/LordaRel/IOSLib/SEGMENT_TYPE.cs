/*
 * Kinds of drawn segment: test, outline, track, route and 2D outline.
 */
namespace LordaRel.IOSLib
{
	public enum SEGMENT_TYPE {
	SEG_TEST,SEG_OUTLINE,SEG_TRACK,SEG_ROUTE,OUTLINE_2D
	}
}
