using Foundation;
using UIKit;
using CoreGraphics;

namespace OBLADOR
{
public class XImage
{
	public	static bool	overlay_some_text = false;
	public	XImage()
	{
		
	}
	/// <summary>
	/// Fills data with premultiplied RGBA, 4 bytes per pixel. data is sized from the texture size,
	/// and rows use the texture width as stride; a larger image is clipped: 256x256
	/// gives 262144 bytes.
	/// </summary>
	public static	void	GetImagaDataFromPath(string path,out byte[] data,int TEXTURE_HEIGHT,int TEXTURE_WIDTH)
	{
		const int 		bitsPerComponent = 8;
		const int		bytesPerPixel = 4;

		CGColorSpace		colorSpace = CGColorSpace.CreateDeviceRGB();
		CGImageAlphaInfo	bitmapInfo = CGImageAlphaInfo.PremultipliedLast;
		int					bytesPerRow;
		int totalBytes = TEXTURE_WIDTH * TEXTURE_HEIGHT * 4;
		data = new byte[totalBytes];

		UIImage		uiimage = UIImage.LoadFromData(NSData.FromFile(path));
		// For an unreadable file, data stays all zero.
		if (uiimage == null) {
			colorSpace.Dispose();
			return;
			}

		CGImage			cgImage = uiimage.CGImage;
		int textureImageWidth = (int)cgImage.Width;
		int textureImageHeight = (int)cgImage.Height;

		CGContext bitmapContext = null;
		// A 256-pixel-wide texture gives 1024 bytes per row.
		bytesPerRow = bytesPerPixel * TEXTURE_WIDTH;
			bitmapContext = new CGBitmapContext(data,TEXTURE_WIDTH,TEXTURE_HEIGHT,bitsPerComponent,bytesPerRow,colorSpace,bitmapInfo);

		 colorSpace.Dispose();

		
		// This emulates the OpenGL flipped data space
		bitmapContext.TranslateCTM(0,TEXTURE_HEIGHT);
		// Together with the translate this flips y, so the first row in data is the image's bottom
		// row.
		bitmapContext.ScaleCTM(1,-1);
		
		// This sets the quartz context to copy the source data (as opposed to blending or mixing the src and dest)
		bitmapContext.SetBlendMode(CGBlendMode.Copy);
		
		// Draw the loaded image inside the quartz context and therefore inside the shared data
		bitmapContext.DrawImage(new CGRect(0,0,textureImageWidth,textureImageHeight),cgImage);

		if (overlay_some_text) {
			bitmapContext.SetFillColor(1,1,1,1);
			bitmapContext.SelectFont("Helvetica-Bold", 70, CGTextEncoding.MacRoman);
			bitmapContext.SetTextDrawingMode(CGTextDrawingMode.Fill);

			bitmapContext.ShowTextAtPoint(textureImageWidth/2,textureImageHeight/4,"the text");
		}

	}
	public	static	UIImage FromFile (string filename)
	{
		UIImage ret = UIImage.FromFile(filename);
		return ret;
	}
}
}
