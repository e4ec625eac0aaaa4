/*
 * A touch-enabled MView that caches the SceneController singleton and sets SelfNoEventMatch.
 */
using CoreGraphics;
using Foundation;
using UIKit;
using MonoTouch.Dialog;
using FenneRo;

namespace LordaRel.IOSLib
{
	public class CursorView : MView
	{
		private SceneController sceneController;
		public CursorView ()
		{
			sceneController = SceneController.instance;
			this.UserInteractionEnabled = true;
			this.SelfNoEventMatch = true;
		}

		
	}	
}
