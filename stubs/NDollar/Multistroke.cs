// Stand-in for the $N multistroke recogniser's Multistroke (Recognizer.NDollar): a template of strokes and its unistrokes.
using System.Collections.Generic;

namespace Recognizer.NDollar
{
	public partial class Multistroke
	{
		internal string name;
		internal int num_strokes;

		// Every order and direction of the strokes, each joined into one unistroke.
		internal List<Gesture> unistrokes = new List<Gesture>();

		public Gesture OriginalGesture;

		internal Multistroke(string name, List<List<PointR>> strokes)
		{
			this.name = name;
			num_strokes = strokes.Count;
			var all = new List<PointR>();
			foreach (var s in strokes)
				all.AddRange(s);
			OriginalGesture = new Gesture(all);

			foreach (var order in permutations(strokes.Count)) {
				for (int dirs = 0; dirs < 1 << strokes.Count; dirs++) {
					var pts = new List<PointR>();
					foreach (int i in order) {
						var s = new List<PointR>(strokes[i]);
						if ((dirs >> i & 1) != 0)
							s.Reverse();
						pts.AddRange(s);
					}
					unistrokes.Add(new Gesture(pts));
				}
			}
		}

		static List<int[]> permutations(int n)
		{
			var result = new List<int[]>();
			permute(new int[n], new bool[n], 0, result);
			return result;
		}

		static void permute(int[] order, bool[] used, int k, List<int[]> result)
		{
			if (k == order.Length) {
				result.Add((int[])order.Clone());
				return;
			}
			for (int i = 0; i < order.Length; i++) {
				if (used[i])
					continue;
				used[i] = true;
				order[k] = i;
				permute(order, used, k + 1, result);
				used[i] = false;
			}
		}
	}
}
