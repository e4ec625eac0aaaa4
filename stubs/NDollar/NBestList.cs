// Stand-in for the $N multistroke recogniser's NBestList (Recognizer.NDollar): the templates ranked by score.
using System.Collections.Generic;

namespace Recognizer.NDollar
{
	public partial class NBestList
	{
		List<KeyValuePair<string, double>> results = new List<KeyValuePair<string, double>>();

		internal void add_result(string name, double score)
		{
			results.Add(new KeyValuePair<string, double>(name, score));
			results.Sort((a, b) => b.Value.CompareTo(a.Value));
		}

		// The best match; null and -1 when no template was compared.
		public string Name { get { return results.Count > 0 ? results[0].Key : null; } }

		public double Score { get { return results.Count > 0 ? results[0].Value : -1; } }
	}
}
