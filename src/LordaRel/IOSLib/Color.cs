/*
 * Holds an RGBA color as four float channels, visible only inside this assembly.
 */
namespace LordaRel.IOSLib
{
	internal struct Color {
		public float red;
		public float green;
		public float blue;
		public float alpha;
	}
}
