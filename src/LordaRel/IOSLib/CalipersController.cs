/*
 * Wires the calipers measuring tool together. The constructor puts the map overlay view on the
 * scene's cursor layer, creates a native distance display whose settings callback opens the
 * caliper menu, and registers a feedback presenter with the scene. The view reports each new
 * distance and bearing through propagate_status, and reset clears both the overlay and the
 * display.
 */
using OBLADOR;
using LordaRel;

using LordaRel.C2D;
using LordaRel.XP;

using OpenTK;

namespace LordaRel.IOSLib
	{
    public class CalipersController
        {
        public CalipersView view;
        public CalipersNative native;

        SceneController sceneController;
        MyFeedbackPresenter fb;

        //********************************************
        public CalipersController(SceneController sceneController, Background bg)
            {
            this.sceneController = sceneController;
            view = new CalipersView(bg, this);
            SceneController.instance.view.cursor_layer.AddSubview(view);
            view.UserInteractionEnabled = true;
            native = new CalipersNative(this);
            native.settings_cb = menu_action;
            fb = new MyFeedbackPresenter(this);
            sceneController.registerFeedback(fb);
            }

        public void menu_action()
            {
            // Selection is cleared before the menu opens, so the endpoint sprites shrink back.
            view.unselect();
            ExtraUI.instance.show_caliper_menu();
            }

        public void show_starting_at(LLPointD ll)
            {
            // Passes a null touch and item 0, so the view's state decides the result. From unused
            // this places point 1, from one point it places point 2, and with two points no point
            // moves.
            view.touch_move(null, Meshing.ll_to_xyz(ll), ll, false, 0);
            }

        public void propagate_status(float distance, LLBearing bearing)
            {
            native.show_distance(distance, bearing);
            fb.feedbackActive();
            }

        //#####################################################
        public void reset()
            {
            Log.imsg("RESET CALIPERS!!");
            view.reset_all();
            native.hide_distance();
            }

        void register_feedback()
            {
            }

        class MyFeedbackPresenter : FeedbackPresenter
            {
            CalipersController outer;
            public MyFeedbackPresenter(CalipersController outer) { this.outer = outer; }
            }

		}
	}
