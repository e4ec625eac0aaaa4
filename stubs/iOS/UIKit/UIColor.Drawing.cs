// Stand-in for UIKit's UIColor (iOS), its drawing part: the CGColor and the current context's fill and stroke.
using CoreGraphics;

namespace UIKit
{
	public partial class UIColor
	{
		public CGColor CGColor { get { return new CGColor (R, G, B, A); } }

		public void SetFill () { UIGraphics.GetCurrentContext ()?.SetFillColor (CGColor); }
		public void SetStroke () { UIGraphics.GetCurrentContext ()?.SetStrokeColor (CGColor); }
	}
}
