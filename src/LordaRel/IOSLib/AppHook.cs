namespace LordaRel.IOSLib
{
	/// <summary>
	/// The scene controller's hook object; it carries no state of its own.
	/// </summary>
	public class AppHook
	{
	}
}
