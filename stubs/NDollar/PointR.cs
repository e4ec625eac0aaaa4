// Stand-in for the $N multistroke recogniser's PointR (Recognizer.NDollar): a stroke point with its time.
namespace Recognizer.NDollar
{
	public partial struct PointR
	{
		public double X;
		public double Y;
		public int T;

		public PointR(double x, double y, int t)
		{
			X = x;
			Y = y;
			T = t;
		}
	}
}
