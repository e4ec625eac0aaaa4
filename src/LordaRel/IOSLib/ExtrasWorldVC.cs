/*
 * A popover of switches that edit global display settings held in SceneController. The five
 * underlay switches act as one radio group. Turning one on sets underlayType to its type, and
 * turning one off sets NONE. update_selection_buttons then reads every switch back from
 * SceneController, so at most one underlay switch stays on. The underlay and tile switches trigger
 * a relayer, while the multi-layer and lat-line switches only set their flags. The owner must call
 * SetPopover before the close action is used.
 */
using System;
using Foundation;
using UIKit;
using OBLADOR;

namespace LordaRel.IOSLib
{
    /// <summary>
    /// The extras popover
    /// </summary>
    public partial class ExtrasWorldVC : UIViewController
    {
        // Popover that holds this controller
        private UIPopoverController popover;

        /// <summary>
        /// Constructor  Just do base stuff.
        /// </summary>
        public ExtrasWorldVC () : base ("ExtrasWorldVC", null)
        {
        }

        // This is called by the main controller to hold the popover that contains this controller
        public void SetPopover(UIPopoverController popover)
        {
            // closeAction dismisses through this reference, so it must be set before that action
            // can fire.
            this.popover = popover;
        }

        public override void DidReceiveMemoryWarning ()
        {
            // Releases the view if it doesn't have a superview.
            base.DidReceiveMemoryWarning ();
        }

        public override void ViewDidLoad ()
        {
            // The switches start from the current scene state. multiLayerButton is not covered by
            // update_selection_buttons, so it is set separately.
            base.ViewDidLoad ();

            update_selection_buttons();
            multiLayerButton.On = SceneController.multiLayer;
        }

        //
        //
        //
        [Action ("closeAction:")]
        void closeAction (NSObject sender)
        {
            // Dismissal goes through the stored popover rather than through this controller.
            popover.Dismiss(true);
        }
        [Action ("simpleEarthAction:")]
        void simpleEarthAction (NSObject sender)
        {
            // Example: turning Simple on while Tiled is selected sets SIMPLE, and the refresh
            // below turns the Tiled switch off. Turning Simple off sets NONE, which leaves no
            // underlay.
            SceneController.underlayType = (LAYER_TYPE) (simpleEarthButton.On ? (int)LAYER_TYPE.SIMPLE: (int)LAYER_TYPE.NONE);
            update_selection_buttons();
            SceneController.trigger_relayer();
        }
        [Action ("testEquidistantAction:")]
        void testEquidistantAction (NSObject sender)
        {
            SceneController.underlayType = (LAYER_TYPE)(testEquidistantButton.On ? (int)LAYER_TYPE.TEST_EQUIDISTANT : (int)LAYER_TYPE.NONE);
            update_selection_buttons();
            SceneController.trigger_relayer();
        }
        [Action ("testMercatorAction:")]
        void testMercatorAction (NSObject sender)
        {
            SceneController.underlayType = (LAYER_TYPE)(testMercatorButton.On ? (int)LAYER_TYPE.TEST_MERCATOR : (int)LAYER_TYPE.NONE);
            update_selection_buttons();
            SceneController.trigger_relayer();
        }
        [Action ("testGoogleAction:")]
        void testGoogleAction (NSObject sender)
        {
            SceneController.underlayType = (LAYER_TYPE)(testGoogleButton.On ? (int)LAYER_TYPE.TEST_GOOGLE : (int)LAYER_TYPE.NONE);
            update_selection_buttons();
            SceneController.trigger_relayer();
        }
        [Action ("tiledEarthAction:")]
        void tiledEarthAction (NSObject sender)
        {
            SceneController.underlayType = (LAYER_TYPE)(tiledEarthButton.On ? (int)LAYER_TYPE.TILED : (int)LAYER_TYPE.NONE);
            update_selection_buttons();
            SceneController.trigger_relayer();
        }
        [Action ("multiLayerAction:")]
        void multiLayerAction (NSObject sender)
        {
            // Only the flag changes here; no relayer is triggered.
            SceneController.multiLayer = multiLayerButton.On;
        }
        [Action ("testTilesAction:")]
        void testTilesAction (NSObject sender)
        {
            // The tile flags are independent of underlayType, but they still trigger a relayer so
            // the scene picks them up.
            SceneController.testTiles = testTilesButton.On;
            update_selection_buttons();
            SceneController.trigger_relayer();
        }
        [Action ("topoTilesAction:")]
        void topoTilesAction (NSObject sender)
        {
            SceneController.topoTiles = topoTilesButton.On;
            update_selection_buttons();
            SceneController.trigger_relayer();
        }
        [Action ("latLinesAction:")]
        void latLinesAction (NSObject sender)
        {
            // Only the flag changes; no relayer is triggered.
            SceneController.showLatLines = latLinesButton.On;
        }


        void update_selection_buttons()
        {
            // Every switch is reset from SceneController rather than from its own state, so the
            // switches always show the settings actually in effect.
            simpleEarthButton.On = SceneController.underlayType == LAYER_TYPE.SIMPLE;
            testEquidistantButton.On = SceneController.underlayType == LAYER_TYPE.TEST_EQUIDISTANT;
            testMercatorButton.On = SceneController.underlayType == LAYER_TYPE.TEST_MERCATOR;
            testGoogleButton.On = SceneController.underlayType == LAYER_TYPE.TEST_GOOGLE;
            tiledEarthButton.On = SceneController.underlayType == LAYER_TYPE.TILED;
            testTilesButton.On = SceneController.testTiles;
            topoTilesButton.On = SceneController.topoTiles;
            latLinesButton.On = SceneController.showLatLines;
        }
    }
}
