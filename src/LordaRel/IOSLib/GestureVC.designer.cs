using Foundation;
using System.CodeDom.Compiler;

namespace LordaRel.IOSLib {
  [Register("GestureVC")]
  partial class GestureVC {
    [Outlet]
    UIKit.UIButton cancelButton { get; set; }

    [Outlet]
    UIKit.UIImageView cancelImage { get; set; }

    [Outlet]
    UIKit.UILabel countdownLabel { get; set; }

    [Outlet]
    GestureView g1View { get; set; }

    [Outlet]
    GestureView g2View { get; set; }

    [Outlet]
    GestureView g3View { get; set; }

    [Outlet]
    GestureView gestureView { get; set; }

    [Outlet]
    UIKit.UILabel statusLabel { get; set; }

    [Outlet]
    UIKit.UIView statusView { get; set; }

    [Action("cancelAction:")]
    partial void cancelAction(Foundation.NSObject sender);

    [Action("editAction:")]
    partial void editAction(Foundation.NSObject sender);

    [Action("nohelperAction:")]
    partial void nohelperAction(Foundation.NSObject sender);

    [Action("actionGesture:")]
    partial void actionGesture(Foundation.NSObject sender);

    void ReleaseDesignerOutlets() {
      if (cancelButton != null) {
        cancelButton.Dispose();
        cancelButton = null;
      }
      if (cancelImage != null) {
        cancelImage.Dispose();
        cancelImage = null;
      }
      if (countdownLabel != null) {
        countdownLabel.Dispose();
        countdownLabel = null;
      }
      if (g1View != null) {
        g1View.Dispose();
        g1View = null;
      }
      if (g2View != null) {
        g2View.Dispose();
        g2View = null;
      }
      if (g3View != null) {
        g3View.Dispose();
        g3View = null;
      }
      if (gestureView != null) {
        gestureView.Dispose();
        gestureView = null;
      }
      if (statusLabel != null) {
        statusLabel.Dispose();
        statusLabel = null;
      }
      if (statusView != null) {
        statusView.Dispose();
        statusView = null;
      }
    }
  }
}
