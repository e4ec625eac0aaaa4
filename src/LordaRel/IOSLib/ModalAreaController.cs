/*
 * Pairs ModalPresenter objects with a ModalAreaController in the same way as the feedback classes.
 * registerFeedback sets the presenter's fbc back-reference, and the constructor publishes the
 * controller through the static instance. ModalPresenter's feedbackActive and feedbackHide check
 * fbc but make no call to the controller, and the controller's handlers only log.
 */
using System.Collections.Generic;
using Mylib;
using UIKit;
using Foundation;
using OpenTK;
using CoreLocation;
using CoreGraphics;
using OBLADOR;
using FenneRo;

namespace LordaRel.IOSLib {
    public class ModalPresenter {
        public ModalAreaController fbc;
        public ModalPresenter() {
        }
        /// <summary>
        /// Base version only logs; subclasses override it to present their content.
        /// </summary>
        public virtual void update() {
            Log.imsg("Present Core");
        }
        public void feedbackActive() {
            if (fbc == null) { return; }
        }
        public void feedbackHide() {
            if (fbc == null) { return; }
        }
    }
    public class ModalAreaController {
        // Tracks data feedback during operations
        public static ModalAreaController instance; // Singleton
        public ChartTableView view;
        SceneController sceneController;
        SceneOld scene;
        UIView vc_view;
        List<FeedbackPresenter> active_feedback = 
            new List<FeedbackPresenter>();

        public ModalAreaController(SceneController sceneController) {
            // Each construction replaces the static instance.
            instance = this;
            this.sceneController = sceneController;
        }
        public void registerFeedback(ModalPresenter fb) {
            Log.imsg("FEEDBACK Make sure vw is correctly shown");
            fb.fbc = this;
        }
        public void feedbackActive(ModalPresenter fb) {
            Log.imsg("FEEDBACK Make sure vw is correctly shown");
        }
        public void feedbackHide(ModalPresenter fb) {
            Log.imsg("FEEDBACK Make sure vw is hidden and any other is shown");
        }
    }
}
