namespace LordaRel.IOSLib
{
	public static class MathHelper2
	{
		// a at t = 0, b at t = 1; t outside 0..1 extrapolates.
		public static float Lerp (float a, float b, float t)
		{
			return a + (b - a) * t;
		}
	}
}
