/*
 * Names the states of a touch location, with Invalid as the zero default.
 */
namespace LordaRel.C2D
{
	public enum TouchLocationState {
		Invalid,
		Moved,
		Pressed,
		Released
	}
}
