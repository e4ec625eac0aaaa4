/*
 * Backs a nib-loaded settings panel whose switches mirror static SceneController flags. Each
 * switch action writes that switch's state back, but only the training and track-info switches are
 * loaded from those flags when the view loads. The constructor records the instance in a static
 * field and keeps the ExtraUI that hides the panel and routes menu taps. The static showing flag
 * is set when the view loads and cleared when it disappears. A left swipe closes the panel, and
 * one button opens a world-extras popover.
 */
using OBLADOR;
using System;
using Foundation;
using UIKit;

namespace LordaRel.IOSLib
{
	[Register ("SettingsOldVC")]
    public class SettingsOldVC : UIViewController {
        ExtraUI extraUI;
        public static SettingsOldVC instance = null;
        public static bool showing = false;

        /// <summary>
        /// Outlets are bound by name to controls in the SettingsOldVC nib and stay null until the
        /// view loads.
        /// </summary>
        [Outlet]
        UISwitch constrainedButton { get; set; }

        [Outlet]
        UISwitch displayTrianglesButton { get; set; }

        [Outlet]
        UIButton extrasWorldButton { get; set; }

        [Outlet]
        UISwitch fadeButton { get; set; }

        [Outlet]
        UISwitch frostyButton { get; set; }

        [Outlet]
        UISwitch gpsDisableButton { get; set; }

        [Outlet]
        UISwitch memdebugButton { get; set; }

        [Outlet]
        UIView notapView { get; set; }

        [Outlet]
        UISwitch showChartButton { get; set; }

        [Outlet]
        UISwitch showLabelsButton { get; set; }

        [Outlet]
        UISwitch showNavlinesButton { get; set; }

        [Outlet]
        UISwitch showOutlinesButton { get; set; }

        [Outlet]
        UISwitch showOverlaysButton { get; set; }

        [Outlet]
        UISwitch showTrackButton { get; set; }

        [Outlet]
        UISwitch showWorldButton { get; set; }

        [Outlet]
        UISwitch simulateGpsButton { get; set; }

        [Outlet]
        UISwitch sphericalButton { get; set; }

        [Outlet]
        UISwitch trackInfoButton { get; set; }

        [Outlet]
        UISwitch trainingButton { get; set; }
        
        public SettingsOldVC (ExtraUI extraUI) : base ("SettingsOldVC", null)
		{
			// Each construction replaces the static instance.
			instance = this;
			this.extraUI = extraUI;
		}

		public override void DidReceiveMemoryWarning()
		{
			base.DidReceiveMemoryWarning();
		}

        public override void ViewDidLoad() {
            base.ViewDidLoad();
            
            // A left swipe closes the panel the same way the close button does, passing no sender.
            var swipeLeft = new UISwipeGestureRecognizer(g => {
                CloseAction(null);
            });
            swipeLeft.Direction = UISwipeGestureRecognizerDirection.Left;
            this.View.AddGestureRecognizer(swipeLeft);
            
            showing = true;
            
            // Only these two switches are set from current state here; the other switches are not
            // touched.
            trainingButton.On = SceneController.gesture_training;
            trackInfoButton.On = SceneController.track_info;
        }
        public override void ViewDidDisappear(bool animated) {
            base.ViewDidDisappear(animated);
            showing = false;
        }

        [Action ("CloseAction:")]
        void CloseAction (Foundation.NSObject sender)
        {
            extraUI.LeftPanelHide();
        }
        [Action ("menuAction:")]
        void menuAction (Foundation.NSObject sender)
        {
            // The button's Tag selects the menu entry. A sender that is not a UIButton makes the
            // cast yield null, and reading Tag then throws.
            extraUI.MenuAction((int)(sender as UIButton).Tag);
        }
        [Action ("trainingAction:")]
        void trainingAction (Foundation.NSObject sender)
        {
            SceneController.gesture_training = trainingButton.On;
        }
        [Action ("ExtrasWorldAction:")]
        void ExtrasWorldAction (Foundation.NSObject sender)
        {
            var extrasWorld = new ExtrasWorldVC();
            var popController = new UIPopoverController(extrasWorld);
            // The child receives its popover before it is presented, and its background is set to
            // match the popover's.
            extrasWorld.SetPopover(popController);
            extrasWorld.View.BackgroundColor = popController.BackgroundColor;
            // The popover is anchored on the button's frame in this view's coordinates, with its
            // arrow pointing left.
            popController.PresentFromRect(extrasWorldButton.Frame, View, UIPopoverArrowDirection.Left, true);
        }
        
        [Action ("ExtrasChartAction:")]
        void ExtrasChartAction (Foundation.NSObject sender)
        {
        }

        [Action ("fadeAction:")]
        void fadeAction (Foundation.NSObject sender)
        {
            SceneController.legacy_fade = fadeButton.On;
        }
        [Action ("simulateGpsAction:")]
        void simulateGpsAction (Foundation.NSObject sender)
        {
            SceneController.gps_simulate = simulateGpsButton.On;
            // reinit runs after the flag is written, so it sees the new value.
            Navigation.reinit();
        }
        [Action ("trackInfoAction:")]
        void trackInfoAction (Foundation.NSObject sender)
        {
            SceneController.track_info = trackInfoButton.On;
        }
        
		/// <summary>
		/// Disposes the three outlets and nulls them, so a second call skips them.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (extrasWorldButton != null) {
				extrasWorldButton.Dispose ();
				extrasWorldButton = null;
			}

			if (trackInfoButton != null) {
				trackInfoButton.Dispose ();
				trackInfoButton = null;
			}

			if (trainingButton != null) {
				trainingButton.Dispose ();
				trainingButton = null;
			}
		}
	}
}
