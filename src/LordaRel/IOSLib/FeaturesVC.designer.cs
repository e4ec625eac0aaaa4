using Foundation;
using System.CodeDom.Compiler;

namespace LordaRel.IOSLib {
  [Register("FeaturesVC")]
  partial class FeaturesVC {
    [Outlet]
    UIKit.UIButton addButton { get; set; }

    [Outlet]
    UIKit.UIButton editButton { get; set; }

    [Outlet]
    UIKit.UIButton exploreButton { get; set; }

    [Outlet]
    UIKit.UIButton mobButton { get; set; }

    [Outlet]
    UIKit.UISegmentedControl modeControl { get; set; }

    [Outlet]
    UIKit.UIButton NavButton { get; set; }

    [Outlet]
    UIKit.UIButton routeButton { get; set; }

    [Outlet]
    UIKit.UIButton WeatherButton { get; set; }

    [Action("CloseAction:")]
    partial void CloseAction(Foundation.NSObject sender);

    [Action("menuAction:")]
    partial void menuAction(Foundation.NSObject sender);

    [Action("navigateAction:")]
    partial void navigateAction(Foundation.NSObject sender);

    [Action("weatherAction:")]
    partial void weatherAction(Foundation.NSObject sender);

    [Action("routeAction:")]
    partial void routeAction(Foundation.NSObject sender);

    [Action("exploreAction:")]
    partial void exploreAction(Foundation.NSObject sender);

    [Action("mobAction:")]
    partial void mobAction(Foundation.NSObject sender);

    [Action("modeAction:")]
    partial void modeAction(Foundation.NSObject sender);

    void ReleaseDesignerOutlets() {
      if (modeControl != null) {
        modeControl.Dispose();
        modeControl = null;
      }
    }
  }
}
