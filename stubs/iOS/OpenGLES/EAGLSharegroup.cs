// Stand-in for OpenGLES' EAGLSharegroup (iOS): the group of contexts that share GL objects.
using Foundation;

namespace OpenGLES
{
	public partial class EAGLSharegroup : NSObject
	{
		// new contexts of the group share with this one
		internal EAGLContext host_first;
	}
}
