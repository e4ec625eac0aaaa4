// Stand-in for the $N multistroke recogniser's GeometricRecognizer (Recognizer.NDollar): loads templates and matches strokes to them.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Recognizer.NDollar
{
	public partial class GeometricRecognizer
	{
		public List<Multistroke> Gestures = new List<Multistroke>();

		public int NumGestures { get { return Gestures.Count; } }

		/// <summary>
		/// Adds the template in an XML file: &lt;Gesture Name="..."&gt; holding &lt;Stroke&gt;s of
		/// &lt;Point X="..." Y="..."/&gt;s, Y upwards.
		/// </summary>
		public void LoadGesture(string filename)
		{
			var root = XDocument.Load(filename).Root;
			var strokes = new List<List<PointR>>();
			foreach (var s in root.Elements("Stroke")) {
				var pts = new List<PointR>();
				foreach (var p in s.Elements("Point"))
					pts.Add(new PointR((double)p.Attribute("X"), (double)p.Attribute("Y"), 0));
				strokes.Add(pts);
			}
			Gestures.Add(new Multistroke((string)root.Attribute("Name"), strokes));
		}

		/// <summary>
		/// Scores the points (the strokes joined in the order drawn) against each template of the
		/// same number of strokes, through the template's unistrokes that start in a like direction.
		/// </summary>
		public NBestList Recognize(List<PointR> points, int numStrokes)
		{
			var candidate = new Gesture(points);
			var list = new NBestList();
			foreach (var m in Gestures) {
				if (m.num_strokes != numStrokes)
					continue;
				double best = double.MaxValue;
				foreach (var u in m.unistrokes) {
					if (Utils.angle_between(candidate.start, u.start) <= Utils.START_ANGLE)
						best = Math.Min(best, Utils.distance_at_best_angle(candidate.norm, u.norm));
				}
				if (best < double.MaxValue)
					list.add_result(m.name, 1 - best / Utils.HALF_DIAGONAL);
			}
			return list;
		}
	}
}
