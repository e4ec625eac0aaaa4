/*
 * Easing curves: Step, Linear and Sine, then polynomials of degree two to five.
 */
namespace OBLADOR
{
	public enum EasingType {
		Step,
		Linear,
		Sine,
		Quadratic,
		Cubic,
		Quartic,
		Quintic
	}
}
