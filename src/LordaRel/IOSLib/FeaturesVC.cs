/*
 * Runs the left panel of feature buttons. Each mode button sets static flags on SceneController,
 * may call TouchMove.mode_rescale, and then hides the panel through the injected ExtraUI. The
 * static showing flag is true from ViewDidLoad until ViewDidDisappear.
 */
using Foundation;
using UIKit;
using Recognizer;
using Recognizer.NDollar;

namespace LordaRel.IOSLib {
  public partial class FeaturesVC : UIViewController {
    public static bool showing = false;
    ExtraUI extraUI;
    public static FeaturesVC instance;
    /// <summary>
    /// Holds which mode button was pressed last (1 navigate, 2 weather, 3 route, 4 explore, 5 mob).
    /// It starts at 0, so the first press of navigate or weather always rescales.
    /// </summary>
    int last_button = 0;

    public FeaturesVC(ExtraUI extraUI) : base("FeaturesVC", null) { 
      instance = this; 
      this.extraUI = extraUI;
    }

    public override void DidReceiveMemoryWarning() {
      base.DidReceiveMemoryWarning();
    }
    
    public override void ViewDidLoad() {
      base.ViewDidLoad();
      // A tap anywhere on the background closes the panel, passing null because CloseAction
      // ignores its sender.
      var tapBackground = new UITapGestureRecognizer(g => { CloseAction(null); });
      this.View.AddGestureRecognizer(tapBackground);
      FeaturesVC.showing = true;
      modeControl.SelectedSegment = 1;
    }

    public override void ViewDidDisappear(bool animated) {
      base.ViewDidDisappear(animated);
      FeaturesVC.showing = false;
    }

    partial void CloseAction (NSObject sender) {
      extraUI.LeftPanelHide();
    }

    partial void menuAction(NSObject sender) {
      // The button's Tag picks the menu entry. A sender that is not a UIButton makes the cast
      // null, and reading Tag then throws.
      extraUI.MenuAction((int) ((sender as UIButton)).Tag);
    }
		
    partial void navigateAction(NSObject sender) {
      SceneController.showChart = true;
      SceneController.showUnderlay = false;
      // For example, pressing navigate twice rescales only once, but pressing weather and then
      // navigate rescales each time.
      if (last_button != 1) { TouchMove.mode_rescale("zoom_in"); }
      SceneController.gps_disabled = false;
      last_button = 1;
      close();
    }

    partial void weatherAction(NSObject sender) {
      SceneController.showUnderlay = true;
      if (last_button != 2) { TouchMove.mode_rescale("zoom_out"); }
      SceneController.gps_disabled = true;
      last_button = 2;
      close();
    }
    
    partial void routeAction(NSObject sender) {
      SceneController.gps_disabled = true;
      last_button = 3;
      // Route opens settings through the static ExtraUI.instance rather than the extraUI field.
      ExtraUI.instance.show_settings(true);
      close();
    }

    partial void exploreAction(NSObject sender) {
      SceneController.showUnderlay = true;
      SceneController.gps_disabled = true;
      last_button = 4;
      close();
    }

    partial void mobAction(NSObject sender) {
      SceneController.gps_disabled = false;
      // Unlike navigate and weather, mob rescales on every press whatever last_button holds.
      TouchMove.mode_rescale("mob");
      last_button = 5;
      close();
    }

    partial void modeAction(NSObject sender) {
        ExtraUI.lpanel_persist(0);
        extraUI.MenuShow();
    }

    void close() {
      extraUI.LeftPanelHide();
    }
  }
}
