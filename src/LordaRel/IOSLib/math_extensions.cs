using OpenTK;

namespace LordaRel.IOSLib
{
	/// <summary>
	/// Vector helpers of the animation states: values of up to four floats are handled as a
	/// Vector4, with the missing components zero.
	/// </summary>
	public static class math_extensions
	{
		public static float[] dup (float[] vec)
		{
			if (vec == null)
				return null;
			return (float[])vec.Clone ();
		}

		public static Vector4 vector4r (float[] vec)
		{
			var v = new Vector4 ();
			for (int i = 0; vec != null && i < vec.Length && i < 4; i++)
				v [i] = vec [i];
			return v;
		}

		public static float squaredNorm (Vector4 v)
		{
			return v.LengthSquared;
		}

		public static float byindex (Vector4 v, int i)
		{
			return v [i];
		}

		public static float[] floatArray (Vector4 v, int n)
		{
			var ret = new float[n];
			for (int i = 0; i < n && i < 4; i++)
				ret [i] = v [i];
			return ret;
		}
	}
}
