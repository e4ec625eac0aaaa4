/*
 * Array helpers. One copies an ArraySegment's range into a new array. The other takes the first
 * count floats and returns the same array, without copying, when its length already equals count.
 */
using System;

namespace LordaRel.IOSLib
{
	public static class arr_extensions
	{
		public static T[] ToArray<T>(this ArraySegment<T> arraySegment)
		{
			T[] result = new T[arraySegment.Count];
			Array.Copy(arraySegment.Array, arraySegment.Offset, result, 0, arraySegment.Count);
			return result;
		}

		public static float[] Head(this float[] array, int count)
		{
			int length = array.Length;
			if (length == count) {
				return array;
			} else {
				float[] head = new float[count];
				Array.Copy(array, 0, head, 0, count);
				return head;
			}
		}
	}
}
