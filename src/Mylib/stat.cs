namespace Mylib
{
	public static class stat
	{
		public static void imsg (string format, params object[] args)
		{
			FenneRo.clib.imsg (format, args);
		}
	}
}
