/*
 * One registry entry: a lookup name, the blocks that copy a target's value into and out of a float
 * array, and a threshold, all set once by the constructor.
 */
using CoreGraphics;
using CoreAnimation;
using UIKit;
using OpenTK;

namespace LordaRel.IOSLib
{
	public class POPStaticAnimatablePropertyState {

		public string name;
		public pop_animatable_read_block readBlock;
		public pop_animatable_write_block writeBlock;
		public float threshold;

		public POPStaticAnimatablePropertyState (string name, pop_animatable_read_block readBlock, pop_animatable_write_block writeBlock, float threshold) {
			this.name = name;
			this.threshold = threshold;
			this.readBlock = readBlock;
			this.writeBlock = writeBlock;
		}


	}
}
