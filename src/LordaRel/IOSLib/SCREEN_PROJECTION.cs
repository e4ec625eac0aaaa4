/*
 * Screen projection choices: NONE and ALL, then three named projections.
 */
namespace LordaRel.IOSLib
{
	public enum SCREEN_PROJECTION {NONE, ALL, SPHERICAL, EQUIDISTANT, MERCATOR}
}
