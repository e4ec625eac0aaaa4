// Stand-in for UIKit's UIView (iOS), its layer part: the view's layer follows its bounds, centre and transform.
using CoreAnimation;
using CoreGraphics;

namespace UIKit
{
	public partial class UIView
	{
		partial void host_sync_layer ()
		{
			if (layer == null)
				return;
			layer.Bounds = bounds;
			layer.AnchorPoint = new CGPoint (0.5f, 0.5f);
			layer.Position = center;
			layer.Transform = CATransform3D.MakeFromAffine (transform);
		}
	}
}
