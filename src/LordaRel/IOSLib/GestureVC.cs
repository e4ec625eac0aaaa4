/*
 * Shows the gesture recognizer's state. Three reference gestures are drawn from gesture_points 0
 * to 2, and the live gesture and best match appear whenever UpdateStatus is called. The text of
 * the countdown label is the state of the cancel button: while a countdown runs, cancel pauses the
 * recognizer, and otherwise it dismisses the view.
 */
using System;
using Foundation;
using UIKit;
using Recognizer;
using Recognizer.NDollar;


namespace LordaRel.IOSLib {
  public partial class GestureVC : UIViewController {
    public static bool showing = false;
    public static GestureVC instance;
    public MGestureRecognizer g;

    /// <summary>
    /// The static instance is what UnShow removes, so a GestureVC must have been constructed before
    /// UnShow is called.
    /// </summary>
    public GestureVC(MGestureRecognizer g) : base("GestureVC", null) { instance = this; this.g = g;}

    public override void DidReceiveMemoryWarning() {
      base.DidReceiveMemoryWarning();
    }

    public override void ViewDidLoad() {
      base.ViewDidLoad();
      this.View.AutoresizingMask = UIViewAutoresizing.All;
      var tapBackground = new UITapGestureRecognizer(gg => { cancelAction(null); });
      this.View.AddGestureRecognizer(tapBackground);
      GestureVC.showing = true;

      // Only the live gesture view draws with its Y axis flipped. The reference views keep the
      // default.
      gestureView.invert = true;

      g1View.SetPoints(g.gesture_points(0));
      g2View.SetPoints(g.gesture_points(1));
      g3View.SetPoints(g.gesture_points(2));

      statusView.Layer.CornerRadius = 8;
      statusView.Layer.MasksToBounds = true;

      // Empty text means no countdown is running, and cancelAction relies on it.
      countdownLabel.Text = "";
      cancelImage.Image = UIImage.FromFile("cancel.png");
    }


    public override void ViewDidDisappear(bool animated) {
      base.ViewDidDisappear(animated);
      GestureVC.showing = false;
    }

    public static void UnShow() {
      var controller = instance;
      controller.View.RemoveFromSuperview();
      controller.RemoveFromParentViewController();
    }

    public void UpdateStatus() {
      string status = "no result";
      if (g.result != null) {
        // Example: a score of 0.6789 displays as Probability=0.68, yet the background stays white
        // because 0.6789 is below 0.68.
        status = "Best Match: " + g.result.Name + " Probability=" + Math.Round(g.result.Score, 2);
      }
      if (g.result != null && g.result.Score >= 0.68) {
        statusView.BackgroundColor = UIColor.Green;
      } else {
        statusView.BackgroundColor = UIColor.White;
      }
      gestureView.SetPoints(g.the_points());
      statusLabel.Text = status;
    }

    public void warn_nomatch() {
      // The light red set here lasts until the next UpdateStatus sets green or white.
      statusView.BackgroundColor = UIColor.FromRGB(1, 0.5f, 0.5f);
    }

    public void countdown() {
      countdownLabel.Text = "Actioning in\n" + g.end_count.ToString() + " seconds";
      // The pause icon is restored to cancel once the countdown is paused.
      cancelImage.Image = UIImage.FromFile("pause.png");
    }

    partial void cancelAction(NSObject sender) {
      // "Paused" or empty text dismisses the view. Any other text means a countdown is running, so
      // the recognizer is cancelled and the label switches to "Paused".
      if (countdownLabel.Text == "Paused" || countdownLabel.Text == "") {
        UnShow();
      } else {
        g.cancel();
        countdownLabel.Text = "Paused";
        cancelImage.Image = UIImage.FromFile("cancel.png");
      }
    }

    partial void editAction (NSObject sender) {
    }

    partial void nohelperAction(NSObject sender) {
      g.cancel();
      SceneController.gesture_training = false;
      new UIAlertView("Gesture Helper", "From now on the gesture helper will remain disabled unless there is a problem", null, "OK", null).Show();
    }

    partial void actionGesture(NSObject sender) {
      new UIAlertView("Gesture Helper", "Action it after all!", null, "OK", null).Show();
    }
  }
}
