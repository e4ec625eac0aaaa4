/*
 * Thin controller that creates its own NavPaneControllerNative and passes show, hide and
 * course-and-speed updates to it.
 */
using Mylib;
using UIKit;
using Foundation;
using OpenTK;
using CoreLocation;
using CoreGraphics;

namespace LordaRel.IOSLib
{
    public class NavPaneController
    {
        SceneController sceneController;
        NavPaneControllerNative native;
        public NavPaneController(SceneController sceneController)
        {
            this.sceneController = sceneController;
            // Built here, so SceneVC.instance must exist when this controller is constructed.
            native = new NavPaneControllerNative(this);
        }

        /// <summary>
        /// True shows the pane; false removes it.
        /// </summary>
        public void updateShowing(bool vis) {
            if (vis) {
                native.show_nav();
            } else {
                native.hide_nav();
            }
        }
        public void show_current_course_speed(float course, float speed) {
            native.show_current_course_speed(course, speed);
        }
    }
}
