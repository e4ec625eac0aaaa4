using System;

namespace LordaRel.IOSLib
{
	/// <summary>
	/// Integer 2-vector for GL port and view sizes in pixels; width and height are x and y.
	/// </summary>
	public struct ivec2
	{
		public int x, y;

		public static readonly ivec2 Empty = new ivec2 (0, 0);

		public ivec2 (int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public ivec2 (nfloat x, nfloat y) : this ((int)x, (int)y)
		{
		}

		public int width {
			get { return x; }
			set { x = value; }
		}

		public int height {
			get { return y; }
			set { y = value; }
		}

		public static ivec2 operator / (ivec2 v, int d)
		{
			return new ivec2 (v.x / d, v.y / d);
		}

		public static bool operator == (ivec2 a, ivec2 b)
		{
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator != (ivec2 a, ivec2 b)
		{
			return !(a == b);
		}

		public override bool Equals (object obj)
		{
			return obj is ivec2 && this == (ivec2)obj;
		}

		public override int GetHashCode ()
		{
			return x * 31 + y;
		}
	}
}
