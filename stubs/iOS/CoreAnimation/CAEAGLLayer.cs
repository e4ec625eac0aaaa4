// Stand-in for CoreAnimation's CAEAGLLayer (iOS): the layer whose pixels OpenGL ES draws; its bounds and scale give the colour renderbuffer's size.
namespace CoreAnimation
{
	public partial class CAEAGLLayer : CALayer
	{
	}
}
