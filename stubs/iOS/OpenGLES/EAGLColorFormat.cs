// Stand-in for OpenGLES' EAGLColorFormat (iOS): the colour formats of a GL layer's renderbuffer.
using Foundation;

namespace OpenGLES
{
	public static partial class EAGLColorFormat
	{
		public static readonly NSString RGBA8 = new NSString ("EAGLColorFormatRGBA8");
	}
}
