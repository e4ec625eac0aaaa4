/*
 * Animation subclass that only marks its state type as Custom; beginTime always returns 0.
 */
using CoreAnimation;
using CoreGraphics;
using Foundation;
using UIKit;

using OpenTK;

namespace LordaRel.IOSLib
{
	class POPCustomAnimation : POPAnimation
	{
		double currentTime;
		double elapsedTime;

		public POPCustomAnimation () {
			_state.type = POPAnimationType.Custom;
		}

		public double beginTime() {
			var unknown = 0.0;
			return unknown;
		}
	}

}
