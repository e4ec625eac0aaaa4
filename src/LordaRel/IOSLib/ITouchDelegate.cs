/*
 * Targeted handler for MTouch values, each with a timestamp; only TouchBegan returns a bool, and
 * TouchPriority is inherited.
 */
using LordaRel.C2D;

namespace LordaRel.IOSLib
{
	public interface ITouchDelegate : ICCTouchDelegate
	{
		bool TouchBegan(MTouch pTouch, double timestamp);
		void TouchMoved(MTouch pTouch, double timestamp);
		void TouchEnded(MTouch pTouch, double timestamp);
	}
}
