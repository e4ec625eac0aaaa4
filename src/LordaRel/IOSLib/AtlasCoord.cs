using OpenTK;
using CoreGraphics;
using OBLADOR;
#if __IOS__
using LordaRel.IOSLib;
#else
using OBLADOR.Foundation;
using LordaRel.Libs;
#endif
#if __IOS__
namespace LordaRel.IOSLib
#else
namespace OBLADOR.Foundation
#endif
{
	public class AtlasCoord {
		public CGPoint offset;
		public CGSize size;

		public AtlasCoord(float x, float y, float w, float h) {
			offset = new CGPoint(x, y);
			size = new CGSize(w, h);
		}
	}
}
