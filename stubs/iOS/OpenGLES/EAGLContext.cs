// Stand-in for OpenGLES' EAGLContext (iOS): a real OpenGL ES 2.0 context made with EGL on Mesa (surfaceless).
using System;
using Foundation;

namespace OpenGLES
{
	public partial class EAGLContext : NSObject
	{
		// the host's `shot FILE.png`: writes the last presented frame, right side up
		public static void host_shot (string file)
		{
		}
	}
}
