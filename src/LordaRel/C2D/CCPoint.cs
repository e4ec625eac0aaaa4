namespace LordaRel.C2D
{
	public struct CCPoint
	{
		public float X;
		public float Y;

		public CCPoint (float x, float y)
		{
			X = x;
			Y = y;
		}

		public static CCPoint operator - (CCPoint a, CCPoint b)
		{
			return new CCPoint (a.X - b.X, a.Y - b.Y);
		}

		public static explicit operator CCPoint (OpenTK.Vector2 v)
		{
			return new CCPoint (v.X, v.Y);
		}
	}
}
