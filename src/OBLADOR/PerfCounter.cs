using System;
using System.Collections.Generic;
using System.Linq;

namespace OBLADOR
{
	public class PerfCounter
	{
		public bool reset_on_info = true;
		public bool raw = false;

		List<double> samples = new List<double> ();

		public int Count {
			get { return samples.Count; }
		}

		public double Min {
			get { return samples.Count == 0 ? 0 : samples.Min (); }
		}

		public double Max {
			get { return samples.Count == 0 ? 0 : samples.Max (); }
		}

		public double Avg ()
		{
			return samples.Count == 0 ? 0 : samples.Average ();
		}

		public double StdDeviation ()
		{
			if (samples.Count == 0)
				return 0;
			double avg = Avg ();
			return Math.Sqrt (samples.Sum (s => (s - avg) * (s - avg)) / samples.Count);
		}

		public void Clear ()
		{
			samples.Clear ();
		}
	}
}
