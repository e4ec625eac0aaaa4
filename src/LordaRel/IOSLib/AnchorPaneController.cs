/*
 * Keeps a private reference to the SceneController passed to its constructor and has no other
 * state or behavior.
 */
using Mylib;
using UIKit;
using Foundation;
using OpenTK;
using CoreLocation;
using CoreGraphics;
using OBLADOR;

namespace LordaRel.IOSLib
{
	public class AnchorPaneController
	{
		SceneController sceneController;
		public AnchorPaneController(SceneController sceneController)
		{
			this.sceneController = sceneController;
		}
    }
}
