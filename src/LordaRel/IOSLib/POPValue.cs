using CoreGraphics;

namespace LordaRel.IOSLib
{
	/// <summary>
	/// A boxed animation value (from, to, velocity, current), tagged with its POPValueType so that
	/// POPAnimationRuntime can flatten it to floats and back.
	/// </summary>
	public class POPValue
	{
		public POPValueType type;
		public float FloatValue;
		public CGPoint PointFValue;
		public CGSize SizeFValue;
		public CGRect RectangleFValue;

		public POPValue (float val)
		{
			type = POPValueType.Float;
			FloatValue = val;
		}

		public POPValue (CGPoint val)
		{
			type = POPValueType.Point;
			PointFValue = val;
		}

		public POPValue (CGSize val)
		{
			type = POPValueType.Size;
			SizeFValue = val;
		}

		public POPValue (CGRect val)
		{
			type = POPValueType.Rect;
			RectangleFValue = val;
		}
	}
}
