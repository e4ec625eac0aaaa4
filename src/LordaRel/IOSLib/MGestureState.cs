/*
 * Gesture phases, running from Began through Changed to Ended or Cancelled.
 */
namespace LordaRel.IOSLib
{
	public enum MGestureState
	{
		Began,
		Changed,
		Ended,
		Cancelled
	}
}
