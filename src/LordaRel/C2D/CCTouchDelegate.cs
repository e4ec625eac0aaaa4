/*
 * Declares the touch handler contracts. A base interface carries only a priority. A standard
 * delegate receives whole lists of touches for each phase, and a targeted delegate receives one
 * touch and a timestamp, with a bool result on TouchBegan. A separate list delegate carries no
 * priority.
 */
using System.Collections.Generic;

namespace LordaRel.C2D
{
	public interface ICCTouchDelegate
	{
		int TouchPriority { get; }

	}

	public interface ICCStandardTouchDelegate : ICCTouchDelegate
	{
		void TouchesBegan(List<CCTouch> pTouches);
		void TouchesMoved(List<CCTouch> pTouches);
		void TouchesEnded(List<CCTouch> pTouches);
		void TouchesCancelled(List<CCTouch> pTouches);
	}

	public interface ICCTargetedTouchDelegate : ICCTouchDelegate
	{

		bool TouchBegan(CCTouch pTouch, double timestamp);
		void TouchMoved(CCTouch pTouch, double timestamp);
		void TouchEnded(CCTouch pTouch, double timestamp);
		void TouchCancelled(CCTouch pTouch, double timestamp);
	}


	public interface ICCEGLTouchDelegate {
		void TouchesBegan(List<CCTouch> touches);
		void TouchesMoved(List<CCTouch> touches);
		void TouchesEnded(List<CCTouch> touches);
		void TouchesCancelled(List<CCTouch> touches);
	}

}
