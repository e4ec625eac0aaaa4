namespace LordaRel.IOSLib
{
	public static class Director
	{
		// Touch set-up: gives C2D's TouchPanel the window whose touch state it reads.
		public static void touch_init ()
		{
			if (LordaRel.C2D.TouchPanel.PrimaryWindow == null)
				LordaRel.C2D.TouchPanel.PrimaryWindow = new LordaRel.C2D.GameWindow ();
		}
	}
}
