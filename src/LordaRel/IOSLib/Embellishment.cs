/*
 * Builds the overlay drawables at startup and sends them to the Background queue as add and remove
 * requests, so queue must be set before init. Trigger methods hide old drawables at once and set
 * flags. calc_updates later acts on those flags: a relayer rebuilds the weather and animation
 * overlays, and a remesh updates the grid.
 */
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics.ES20;

using UIKit;

namespace LordaRel.IOSLib
{
    public class Embellishment
    {
        //////////////////////////////////////////////////////
        public static Background queue=null;
        public Embellishment()
        {
        }
        public static void init()
        {
            // drawing overlay
            system_atlas = new TexAtlas(1024);
            // The atlas is created once here; drawing code can take this image from system_atlas.
            var image = UIImage.FromFile("heart.png");
            system_atlas.add_image(image);

            // The axes mesh is built, uploaded and added only when axes display is on.
            if(SceneController.showAxes)
            {
                OvXyz xyz = new OvXyz();
                xyz.build_mesh(false); 
                xyz.mesh.mesh_upload(false);
                queue.scene_change(new AddDrawableReq(xyz.mesh));
                Embellishment.xyz = xyz;
            }
            // Two 2D outline meshes are added, one built with each flag value.
            OvOutline2D outline = new OvOutline2D(true);
            outline.build_mesh(false); 

            queue.scene_change(new AddDrawableReq(outline.mesh));
            outline = new OvOutline2D(false);
            outline.build_mesh(false); 

            queue.scene_change(new AddDrawableReq(outline.mesh));
            // The grid is kept in a static field so that remesh can update it later.
            grid = new OvGrid();
            grid.scene_update(); 

            reinit();
        }

        /// <summary>
        /// Creates the controller on first use and updates its scene on every call.
        /// </summary>
        public static void do_bezier()
        {
            if(bezier == null)
                bezier = new BezierSegmentController();
            bezier.scene_update();
        }

        private static OvGrid grid;
        private static OvXyz  xyz;
        public static OvOverlay weather_overlay;
        public static OvAnimatedView anim_overlay;

        private static bool relayer_trigger = false;
        private static bool remesh_trigger = false;

        public static void trigger_relayer2(List<GLMesh> old_drawables)
        {
			GLMesh.hide_drawables (old_drawables);
            relayer_trigger = true;
        }
        public static void trigger_remesh(List<GLMesh> old_drawables)
        {
			GLMesh.hide_drawables (old_drawables);
            remesh_trigger = true;
         }

        /// <summary>
        /// Relayer takes precedence over remesh. If both are set, only the relayer flag is cleared,
        /// and the remesh runs on the next call.
        /// </summary>
        public static void calc_updates()
        {
            if(relayer_trigger)
            {
                relayer_trigger = false;
                reinit();
            }
            else if(remesh_trigger)
            {
                remesh_trigger = false;
                remesh();
            }
        }
        private static void reinit()
        {
            // Removal requests for the current overlays are queued before the replacements, so the
            // old and new overlays do not both stay in the scene.
            remove_old();
            // redraw overlay
            if(SceneController.overlayType == LAYER_TYPE.WEATHER)
            {
                // The weather overlay is rebuilt only when the overlay type is WEATHER; otherwise
                // it stays removed.
                var overlay = new OvOverlay();
                overlay.build_mesh(false);
                overlay.texture_mesh();
                overlay.scene_add(queue);
                weather_overlay = overlay;
            }
            if(SceneController.test_animate)
            {
                OvAnimatedView anim = new OvAnimatedView();
                anim.scene_update();
                anim_overlay = anim;
            }
        }

        public static TexAtlas system_atlas=null;
        public static OvAnyView any_view;
        public static BezierSegmentController bezier=null;

        /// <summary>
        /// Each overlay is removed from the scene and its field cleared; any_view is removed here,
        /// and reinit does not recreate it.
        /// </summary>
        private static void remove_old()
        {
            if(weather_overlay !=null)
            {
                queue.scene_change(new RemDrawableReq(weather_overlay.mesh));
                weather_overlay = null;
            }
            if(anim_overlay !=null)
            {
                queue.scene_change(new RemDrawableReq(anim_overlay.mesh));
                anim_overlay = null;
            }
            if(any_view != null)
            {
                queue.scene_change(new RemDrawableReq(any_view.mesh));
                any_view = null;
            }
        }

        ///////////////////////////////////////////////////////
        public static void retile()
        {
        }
        /////////////////////////////////////////////////////
        public static void remesh()
        {
            // create embellishment meshes
            grid.scene_update();
        }

    }
}
