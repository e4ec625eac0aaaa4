/*
 * Loads an image file into a fixed 1024 by 512 byte buffer, uploads it as a GL texture and exposes
 * the resulting texture id.
 */
using OBLADOR;

namespace OBLADOR
{
	public class Texture
	{
		private int texId;
		private int pboId;
		private byte[] data;
		const int TEXTURE_WIDTH=1024;
		const int TEXTURE_HEIGHT=512;

		private Texture()
		{
		}

		public Texture (string path)
		{
			// Height is passed before width to both calls.
			XImage.GetImagaDataFromPath (path, out data, TEXTURE_HEIGHT, TEXTURE_WIDTH);
			XGL.SetupContext ();
			XGL.LoadTexture (data, TEXTURE_HEIGHT, TEXTURE_WIDTH, out texId, out pboId);
		}

		public int TextureName
		{
			get { return this.texId; }
		}
	}	
}
