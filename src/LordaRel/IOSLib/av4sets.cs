namespace LordaRel.IOSLib
{
	public static class av4sets
	{
		// Rows shown by the chart maintenance menu: one for each of the actions.
		public static int av4_n = 5;
	}
}
