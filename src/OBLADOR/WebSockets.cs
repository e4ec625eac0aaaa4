namespace OBLADOR
{
	/// <summary>
	/// Shares the test scene's camera (MainSpace.SceneView dx, dy, scale) with its peers. The app
	/// names no peer (no host or port), so the location only goes to the log.
	/// </summary>
	public static class WebSockets
	{
		public static void sendLocation ()
		{
			Log.imsg ("LOCATION dx={0} dy={1} scale={2}", MainSpace.SceneView.dx, MainSpace.SceneView.dy, MainSpace.SceneView.scale);
		}
	}
}
