// Stand-in for CoreAnimation's CAEAGLLayer (iOS): the layer whose pixels OpenGL ES draws; its size and scale give the renderbuffer's.
using Foundation;

namespace CoreAnimation
{
	public partial class CAEAGLLayer : CALayer
	{
		// what the drawable properties ask of the renderbuffer
		internal NSString host_color_format = OpenGLES.EAGLColorFormat.RGBA8;
		internal bool host_retained_backing;
	}
}
