using UIKit;

namespace LordaRel.IOSLib
{
	/// <summary>
	/// One image's cell in a TexAtlas, for a GLTexture that lives in the atlas.
	/// </summary>
	public class TexAtlasId
	{
		TexAtlas atlas;
		public uint texture;

		public TexAtlasId (TexAtlas atlas)
		{
			this.atlas = atlas;
		}

		public void init ()
		{
			atlas.init ();
			texture = atlas.texture;
		}

		// the cell the image went to, or null when the atlas is full
		public OffsetCoord set_img (UIImage image)
		{
			int cell = atlas.put (image);
			return cell < 0 ? null : new OffsetCoord (cell);
		}
	}
}
