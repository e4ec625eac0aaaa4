/*
 * Converts between CoreGraphics structs and flat float arrays in a fixed slot order: a point as x,
 * y; a size as width, height; a rect as x, y, width, height; a scalar in slot 0. The values_from_
 * methods write into the caller's array, which must already hold enough slots, and they narrow
 * each coordinate to float.
 */
using CoreGraphics;

namespace LordaRel.IOSLib
{
	public class POPConvert
	{
		public POPConvert ()
		{
		}

		public static CGSize values_to_size(float[] values)
		{
			return new CGSize(values[0], values[1]);
		}

		public static void values_from_size(ref float[] values, CGSize s)
		{
			values[0] = (float)s.Width;
			values[1] = (float)s.Height;
		}

		public static CGPoint values_to_point(float[] values)
		{
			return new CGPoint(values[0], values[1]);
		}

		public static  void values_from_point(ref float[] values, CGPoint p)
		{
			values[0] = (float)p.X;
			values[1] = (float)p.Y;
		}


		public  static CGRect values_to_rect(float[] values)
		{
			return new CGRect(values[0], values[1], values[2], values[3]);
		}

		public static void values_from_rect(ref float[] values, CGRect rect)
		{
			values[0] = (float)rect.X;
			values[1] = (float)rect.Y;
			values[2] = (float)rect.Width;
			values[3] = (float)rect.Height;
		}

		public static float values_to_float(float[] values)
		{
			return values[0];
		}

		public static void values_from_float(ref float[] values, float val)
		{
			values[0] = val;
		}

	}




}
