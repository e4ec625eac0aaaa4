/*
 * Links FeedbackPresenter objects to a FeedbackAreaController. registerFeedback sets each
 * presenter's fbc back-reference, after which the presenter's feedbackActive and feedbackHide
 * forward to the controller; before registration those calls return without effect. The
 * constructor stores each new controller in the static instance, so the last one built is the one
 * reachable from anywhere. The controller's handlers only write log messages.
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
    public class FeedbackPresenter {
        public FeedbackAreaController fbc;
        public FeedbackPresenter() {
        }
        /// <summary>
        /// Base version only logs; subclasses override it to draw their own feedback.
        /// </summary>
        public virtual void update() {
            Log.imsg("Present Core");
        }
        public void feedbackActive() {
            if (fbc == null) { return; }
            fbc.feedbackActive(this);
        }
        public void feedbackHide() {
            if (fbc == null) { return; }
            fbc.feedbackHide(this);
        }
    }
    public class FeedbackAreaController {
        // Tracks data feedback during operations
        public static FeedbackAreaController instance; // Singleton
        public ChartTableView view;
        SceneController sceneController;
        SceneOld scene;
        UIView vc_view;
        List<FeedbackPresenter> active_feedback = 
            new List<FeedbackPresenter>();

        public FeedbackAreaController(SceneController sceneController) {
            // Each construction replaces the static instance.
            instance = this;
            this.sceneController = sceneController;
        }
        public void registerFeedback(FeedbackPresenter fb) {
            Log.imsg("FEEDBACK Make sure vw is correctly shown");
            fb.fbc = this;
        }
        public void feedbackActive(FeedbackPresenter fb) {
            Log.imsg("FEEDBACK Make sure vw is correctly shown");
        }
        public void feedbackHide(FeedbackPresenter fb) {
            Log.imsg("FEEDBACK Make sure vw is hidden and any other is shown");
        }
    }
}
