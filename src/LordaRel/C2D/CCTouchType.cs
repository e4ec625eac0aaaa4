/*
 * Names the touch phases; TouchMax follows the four phases, so its value 4 equals their count.
 */
namespace LordaRel.C2D
{
	public enum CCTouchType
	{
		Began,
		Moved,
		Ended,
		Cancelled,
		TouchMax
	}
}
