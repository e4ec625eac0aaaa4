// Stand-in for the $N multistroke recogniser's Gesture (Recognizer.NDollar): one unistroke, as drawn and normalised.
using System.Collections.Generic;

namespace Recognizer.NDollar
{
	public partial class Gesture
	{
		// The points as drawn.
		public List<PointR> Points;

		internal List<PointR> norm;
		internal PointR start;

		internal Gesture(List<PointR> points)
		{
			Points = points;
			norm = Utils.normalize(points);
			start = Utils.start_unit_vector(norm);
		}
	}
}
