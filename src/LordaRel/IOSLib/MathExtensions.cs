using System;

namespace LordaRel.IOSLib
{
	public static class MathExtensions
	{
		public const double PI = Math.PI;
	}
}
