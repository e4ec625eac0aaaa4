using OpenTK;
using CoreGraphics;
using LordaRel.C2D;

namespace LordaRel.IOSLib
{
	/// <summary>
	/// A point of the scene's root view (in points) to latitude and longitude through the current
	/// camera: on the globe where the touch ray meets the sphere (NaN when it misses), on the flat
	/// map where it meets the map plane z = 0. The GL view is a square centred on the root view,
	/// so the point is first moved into the GL view.
	/// </summary>
	public static class Coord
	{
		public static LLPointD View2D_to_LL (CGPoint pt)
		{
			return View2D_to_LL ((float)pt.X, (float)pt.Y);
		}

		public static LLPointD View2D_to_LL (CCPoint pt)
		{
			return View2D_to_LL (pt.X, pt.Y);
		}

		public static LLPointD View2D_to_LL (float x, float y)
		{
			CGRect gl = SceneVC.instance.glView.Frame;
			Vector2 px = new Vector2 (x - (float)gl.X, y - (float)gl.Y) * SceneController.ScreenScale;
			if (SceneController.spherical)
				return TouchMove.calc_llpoint (px);
			Vector3d near = TouchMove.instance.unproject (px, 0f);
			Vector3d far = TouchMove.instance.unproject (px, 1f);
			Vector3d pt = near + (far - near) * (near.Z / (near.Z - far.Z));
			return SceneController.geometric2D_to_ll (new Vector2d (pt.X, pt.Y));
		}
	}
}
