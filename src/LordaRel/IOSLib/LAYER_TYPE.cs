/*
 * Map layer kinds: none, simple, three projection tests, tiled and weather.
 */
namespace LordaRel.IOSLib
{
	public enum LAYER_TYPE {
	NONE,
	SIMPLE,
	TEST_EQUIDISTANT,
	TEST_MERCATOR,
	TEST_GOOGLE,
	TILED,
	WEATHER
	}
}
