/*
 * Draws a 64 by 64 selection square at a lat/lon point and passes touches on to a target view.
 * scene_update replaces the sprite and records its point in sel_pt. HitTest claims a touch only
 * when a target is set and the touch falls close to sel_pt; the claimed touch events then go
 * straight to the target. hide removes the sprite and clears the target.
 */
using System.Collections.Generic;
using CoreGraphics;
using OpenTK;
using UIKit;
using Foundation;

namespace LordaRel.IOSLib
{
    //===================================================================
    // Selection View
    //   - Intercepts touch events, consumes them
    //   - Branches to target view if needed???
    //   - Tracks currently selected view
    //
    //===================================================================
    public class SelectionView : MView
    {
        public GLMesh selection_mesh = null;
        public GLMesh connector_mesh = null;
        GLTexture square = null;
        GLTexture point = null;

        //--------------------------------------------------------------------------
        // Implementation
        //--------------------------------------------------------------------------
        private MView _targetView;
        /// <summary>
        /// Set from outside to choose which view gets the forwarded touches; hide clears it.
        /// </summary>
        public MView targetView
        {
            get { return _targetView; }
            set { _targetView = value; ;}
        }
        //-------------------------------------------------------------------
        // Constructor: this turns on touch handling on the main view
        //-------------------------------------------------------------------
        public SelectionView()
            : base()
        {
            UserInteractionEnabled = true;
        }

        //-------------------------------------------------------------------
        // Update scene with an updated x, y position
        //-------------------------------------------------------------------
        public void scene_update(LLPointD pt)
        {
            GLTexture t = null;

            if (selection_mesh != null)
            {
                // The sprite's texture reference is dropped before removal, while the square
                // texture stays held in its field for reuse.
                selection_mesh.texture = null;
                RemoveDrawable(selection_mesh);
                selection_mesh = null;
            }

            // The texture is loaded on the first call and shared by every later sprite.
            if (square == null)
            {
                square = new GLTexture("select2.png");
            }
            GLMesh gm = Meshing.sprite_mesh();
            gm.texture = square;
            // The -32, -32 offset centres the 64-point sprite on pt.
            Meshing.createSprite(gm, pt, new CGSize(64, 64), new CGPoint(-32, -32)); 
            // A rotation of zero gives the identity transform.
            gm.view_Transform = OpenTK.Matrix4.CreateRotationZ(0.0f);
            selection_mesh = gm;
            AddDrawable(selection_mesh);
            sel_pt = pt;
        }
        public void hide()
        {
            // Returns when no sprite is shown, and in that case targetView is left as it was.
            if(selection_mesh == null) return;


            selection_mesh.texture = null;
            RemoveDrawable(selection_mesh);
            selection_mesh = null;
            _targetView = null;
        }

        //-------------------------------------------------------------------
        // Return true if event hits within view
        //-------------------------------------------------------------------
        private LLPointD sel_pt;
        public override MView HitTest(CGPoint pt2D, LLPointD ptLL, double timestamp)
        {
            OBLADOR.Log.imsg("SelectionView HitTest: {0}", ptLL);

            // With no target, touches are not claimed, even on the square.
            if (targetView == null) return null;

            if (touch_hit(Meshing.ll_to_xyz(ptLL)))
            {
                OBLADOR.Log.imsg("SelectionView HIT {0}", ptLL);
                return this;
            }
            return null;
        }
        public bool touch_hit(OpenTK.Vector3d loc)
        {
            // Dividing the 0.1 tolerance by display_scale gives the same test as MarksView, which
            // multiplies the distance instead. Example: at display_scale 2 a touch must be within
            // 0.05 units. Here the test is strictly less than.
            double tol = 0.1 / TouchMove.instance.display_scale;
            if (XP.MathStd.dist_pt_pt(Meshing.ll_to_xyz(sel_pt), loc) < tol)
            {
                return true;
            }
            return false;
        }
        //-------------------------------------------------------------------
        public override bool TouchBegan(MTouch touch, double timestamp)
        {
            // Returns false with no target, so the touch is reported as not handled.
            if (targetView == null) return false;
            return targetView.TouchBegan(touch, timestamp);
        }
        //-------------------------------------------------------------------
        public override void TouchMoved(MTouch touch, double timestamp)
        {
            OBLADOR.Log.imsg("MOVE THROUGH SELECT VIEW (NULL)");
            if (targetView == null) return;
            OBLADOR.Log.imsg("MOVE THROUGH SELECT VIEW");
            targetView.TouchMoved(touch, timestamp);
        }
        //-------------------------------------------------------------------
        public override void TouchEnded(MTouch touch, double timestamp)
        {
            if (targetView == null) return;
            targetView.TouchEnded(touch, timestamp);
        }
        //-------------------------------------------------------------------
        public override void TouchesBegan(List<MTouch> touches)
        {
            // These multi-touch handlers forward without checking, so targetView must be set
            // before they are called.
            targetView.TouchesBegan(touches);
        }
        //-------------------------------------------------------------------
        public override void TouchesMoved(List<MTouch> touches)
        {
            targetView.TouchesMoved(touches);
        }
        //-------------------------------------------------------------------
        public override void TouchesEnded(List<MTouch> touches)
        {
            targetView.TouchesEnded(touches);
        }
        //-------------------------------------------------------------------
        public override void TouchesCancelled(List<MTouch> touches)
        {
            targetView.TouchesCancelled(touches);
        }
    }

    //===================================================================
    // Selection Controller
    // 
    //   - Controller for Selection View
    //===================================================================
    //===================================================================
    public class SelectionController
    {
        // View
        private SelectionView view;

        public SelectionController()
        {
        }
    }
}
