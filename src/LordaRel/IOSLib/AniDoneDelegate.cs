/*
 * Calls the constructor's Action when a POP animation reaches its to-value, logging first when
 * SceneController.log_ani is set; a null action is skipped.
 */
using System;
using CoreAnimation;

namespace LordaRel.IOSLib
{
	public class AniDoneDelegate : POPAnimationDelegate
	{
		private Action cb;

		public AniDoneDelegate(Action cb)
		{
			this.cb = cb;
		}

		public override void pop_animationDidReachToValue(POPAnimation anim)
		{
			if (SceneController.log_ani) {
				OBLADOR.Log.imsg ("ANI DELEGATE pop_animationDidReachToValue");
			}
			if (cb != null) {
				cb ();			
			}
		}


	}


}
