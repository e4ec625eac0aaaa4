namespace LordaRel.IOSLib
{
	/// <summary>
	/// Actions of the chart maintenance menu (ActionView4), numbered from 1 in the order of its rows.
	/// </summary>
	public enum actions {
		download_all = 1,
		preprocess_all,
		preprocess_one,
		reset_one,
		acceptTrack
	}
}
