namespace LordaRel.C2D
{
	/// <summary>
	/// The window whose touch panel TouchPanel reads (TouchPanel.PrimaryWindow).
	/// </summary>
	public class GameWindow
	{
		public TouchPanelState TouchPanelState = new TouchPanelState ();
	}
}
