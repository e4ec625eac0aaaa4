/*
 * Callback that receives the tile_spec of an updated image.
 */
namespace LordaRel.IOSLib
{
	public interface IImageUpdated
	{
		void UpdatedImage(tile_spec uri);
	}
}
