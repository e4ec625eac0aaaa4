/*
 * Tile split direction: NONE or one of four compass directions.
 */
namespace LordaRel.IOSLib {
	public enum TILE_SPLIT {NONE, NORTH, SOUTH, EAST, WEST}
}
