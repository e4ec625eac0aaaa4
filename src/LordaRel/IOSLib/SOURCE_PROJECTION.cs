/*
 * Projection of source imagery: equidistant as the zero default, or Mercator.
 */
namespace LordaRel.IOSLib
{
	public enum SOURCE_PROJECTION {EQUIDISTANT, MERCATOR}
}
