using Foundation;
using UIKit;

namespace LordaRel.IOSLib
{
    [Register ("ExtrasWorldVC")]
    partial class ExtrasWorldVC
    {
        [Outlet]
        UISwitch multiLayerButton { get; set; }

        [Outlet]
        UISwitch simpleEarthButton { get; set; }

        [Outlet]
        UISwitch testEquidistantButton { get; set; }

        [Outlet]
        UISwitch testGoogleButton { get; set; }

        [Outlet]
        UISwitch testMercatorButton { get; set; }

        [Outlet]
        UISwitch testTilesButton { get; set; }

        [Outlet]
        UISwitch tiledEarthButton { get; set; }

        [Outlet]
        UISwitch topoTilesButton { get; set; }

        [Outlet]
        UISwitch latLinesButton { get; set; }

        void ReleaseDesignerOutlets ()
        {
            if (latLinesButton != null) {
                latLinesButton.Dispose ();
                latLinesButton = null;
            }

            if (multiLayerButton != null) {
                multiLayerButton.Dispose ();
                multiLayerButton = null;
            }

            if (simpleEarthButton != null) {
                simpleEarthButton.Dispose ();
                simpleEarthButton = null;
            }

            if (testEquidistantButton != null) {
                testEquidistantButton.Dispose ();
                testEquidistantButton = null;
            }

            if (testGoogleButton != null) {
                testGoogleButton.Dispose ();
                testGoogleButton = null;
            }

            if (testMercatorButton != null) {
                testMercatorButton.Dispose ();
                testMercatorButton = null;
            }

            if (testTilesButton != null) {
                testTilesButton.Dispose ();
                testTilesButton = null;
            }

            if (tiledEarthButton != null) {
                tiledEarthButton.Dispose ();
                tiledEarthButton = null;
            }

            if (topoTilesButton != null) {
                topoTilesButton.Dispose ();
                topoTilesButton = null;
            }
        }
    }
}
