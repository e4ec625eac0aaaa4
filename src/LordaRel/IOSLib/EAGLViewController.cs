/*
 * Makes a GL view sized to 90% of the screen bounds the controller's root view, and opens the
 * developer menu on a swipe from the right edge. When the view is about to appear, it starts the
 * view at 60 and then gives XGL the view and its context, which XGL needs for frame sizing and
 * shared contexts.
 */
using UIKit;
using Foundation;
using CoreGraphics;
using OBLADOR;
using OpenTK;
using OpenTK.Graphics.ES20;

namespace LordaRel.IOSLib
{
	[Register ("EAGLViewController")]
	public class EAGLViewController : UIViewController
	{
		/// <summary>
		/// Points at the most recently constructed controller.
		/// </summary>
		public static EAGLViewController instance;

		EAGLView glView;

		public EAGLViewController ()
		{
			instance = this;
		}

		public override void LoadView ()
		{
			base.LoadView ();
			var bounds = UIScreen.MainScreen.Bounds;
			glView = new EAGLView (new CGRect(0, 0, bounds.Width * 0.9f, bounds.Height * 0.9f));
			View = glView;

			var main_gui_recognizer = new UIScreenEdgePanGestureRecognizer();
			main_gui_recognizer.Edges = UIRectEdge.Right;
			main_gui_recognizer.AddTarget(() => {
				// The edge pan keeps firing through its Changed and Ended states, so only Began
				// opens the menu and one swipe opens one dialog.
				if (main_gui_recognizer.State != UIGestureRecognizerState.Began) {
					return;
				}
				Facilities.DevMenu(this);
			});
			View.AddGestureRecognizer(main_gui_recognizer);
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
		}

		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);

			glView.Run(60);
			glView.extra_init();

			XGL.main_context = glView.EAGLContext;
			XGL.view = glView;
		}
	}
}
