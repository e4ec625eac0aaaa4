// Stand-in for UIKit's UIView (iOS), its layer part: the view's layer follows its bounds, centre, transform and scale.
using CoreAnimation;

namespace UIKit
{
	public partial class UIView
	{
		partial void host_sync_layer ()
		{
			if (layer == null)
				return;
			layer.Bounds = bounds;
			layer.Position = center;
			layer.Transform = CATransform3D.MakeFromAffine (transform);
			layer.ContentsScale = ContentScaleFactor;
		}
	}
}
