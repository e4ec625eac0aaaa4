using System;
using OpenTK.Graphics.ES20;
using CoreGraphics;
using UIKit;

namespace LordaRel.IOSLib
{
	/// <summary>
	/// A square GL texture of ATLAS_SZ pixels a side, cut into ATLAS_PARTS x ATLAS_PARTS cells that
	/// are handed out in order, row by row from the top (cell n is OffsetCoord(n)). Each image is
	/// drawn to fill its cell.
	/// </summary>
	public class TexAtlas
	{
		public int ATLAS_SZ;
		public int ATLAS_PARTS = 8;
		public uint texture;
		int used = 0;

		public TexAtlas (int size)
		{
			ATLAS_SZ = size;
		}

		// creates the texture, once; the GL context must be current
		public void init ()
		{
			if (texture != 0)
				return;
			GL.GenTextures (1, out texture);
			GL.BindTexture (TextureTarget.Texture2D, texture);
			GL.TexParameter (TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)All.ClampToEdge);
			GL.TexParameter (TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)All.ClampToEdge);
			GL.TexParameter (TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)All.Linear);
			GL.TexParameter (TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)All.Linear);
			GL.TexImage2D (TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, ATLAS_SZ, ATLAS_SZ, 0, PixelFormat.Rgba, PixelType.UnsignedByte, IntPtr.Zero);
		}

		// the image's cell in texture coordinates, or null when the atlas is full
		public AtlasCoord add_image (UIImage image)
		{
			int cell = put (image);
			if (cell < 0)
				return null;
			var oc = new OffsetCoord (cell);
			float part = 1f / ATLAS_PARTS;
			return new AtlasCoord (oc.X * part, oc.Y * part, part, part);
		}

		// draws the image into the next free cell and gives its number, or -1 when full
		internal int put (UIImage image)
		{
			if (used >= ATLAS_PARTS * ATLAS_PARTS)
				return -1;
			init ();
			int cell = used++;
			int sz = ATLAS_SZ / ATLAS_PARTS;
			var oc = new OffsetCoord (cell);

			byte[] data = new byte[sz * sz * 4];
			CGColorSpace colorSpace = CGColorSpace.CreateDeviceRGB ();
			CGContext ctx = new CGBitmapContext (data, (nint)sz, (nint)sz, (nint)8, (nint)(4 * sz), colorSpace, CGBitmapFlags.PremultipliedLast | CGBitmapFlags.ByteOrder32Big);
			colorSpace.Dispose ();
			ctx.DrawImage (new CGRect (0, 0, sz, sz), image.CGImage);
			ctx.Dispose ();

			GL.BindTexture (TextureTarget.Texture2D, texture);
			GL.TexSubImage2D (TextureTarget.Texture2D, 0, oc.X * sz, oc.Y * sz, sz, sz, PixelFormat.Rgba, PixelType.UnsignedByte, data);
			return cell;
		}
	}
}
