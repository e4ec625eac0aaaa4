using System;

namespace OBLADOR
{
	/// <summary>
	/// Maps progress t (0..1) through the curve of an EasingType: 0 at t = 0, 1 at t = 1. Values of
	/// t outside 0..1 are not clamped.
	/// </summary>
	public static class Easing
	{
		// Slow start: Sine is 1 - cos(t * pi/2), the polynomial types are t^2 .. t^5, Step holds 0
		// until the end.
		public static float EaseIn (double t, EasingType type)
		{
			switch (type) {
			case EasingType.Step:
				return t < 1 ? 0f : 1f;
			case EasingType.Linear:
				return (float)t;
			case EasingType.Sine:
				return (float)(1 - Math.Cos (t * Math.PI / 2));
			default:
				// Quadratic is the power 2, each following type one more.
				return (float)Math.Pow (t, (int)type - (int)EasingType.Quadratic + 2);
			}
		}

		// Ease in over the first half and the mirrored ease out over the second.
		public static float EaseInOut (double t, EasingType type)
		{
			if (t < 0.5)
				return EaseIn (t * 2, type) / 2;
			return 1 - EaseIn ((1 - t) * 2, type) / 2;
		}
	}
}
