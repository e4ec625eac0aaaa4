/*
 * A touchable GL-drawn view, either placed at a fixed frame or tied to a geographic point on the
 * primary chart. scene_update builds its mesh and textures from the names set by apply_images and
 * swaps the mesh into drawables. PointInside hit-tests against that mesh's frame or, when
 * world-tied, against a distance around world_loc. The MScrollGestures created in gestures_init
 * calls Select for press scaling, animate_back after a drag and TouchUpInside for taps. The slide
 * and select methods act on main_mesh, so scene_update must have run before any of them.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics.ES11;
using OpenTK.Graphics;
using Foundation;
using CoreGraphics;
using LordaRel.XP;
using OBLADOR;
using FenneRo;
using UIKit;

namespace LordaRel.IOSLib
{
	public class MScrollView : MView
	{
		UIScrollView vw;			//MScrollView
		CGSize ContentSize;
		CGPoint ContentOffset;
		bool PagingEnabled;

		public MScrollGestures gesture;
		public CGRect start_frame;
	public GLMesh main_mesh;
	public Action<MScrollView> TouchUpInside;

	/// <summary>
	/// Set only by the constructors: the CGRect constructor leaves it false and the bool
	/// constructor sets it true whatever value is passed.
	/// </summary>
	bool world_tied;                                                        //geographic
    public LLPointD world_loc;

	public float Alpha;
	public bool gesture_active;

    public string tex1_name, tex2_name, tex_name;
	public GLTexture tex1, tex2;
	public float tex1_scale, tex2_scale;

	public bool  touch_active=false;
	public float touch_size = 1.1f;
	public bool Selected;                 //Hover state

	public MScrollView (CGRect frame)					//not world
	{
		this.frame_only = frame;
		gestures_init ();

		UserInteractionEnabled = true;
	}
	
	public MScrollView (bool world)						//world
	{
		world_tied = true;
		gestures_init ();

		UserInteractionEnabled = true;
	}

	public void gestures_init()
	{
        gesture = new MScrollGestures (this);
		gesture.Connect ();
	}

    /// <summary>
    /// An animation starts only when the state changes, so repeated Select(true) calls during a
    /// drag do not restart the 0.05 s scale to touch_size.
    /// </summary>
    public void Select(bool sel)
    {
        if (sel && !this.Selected){						
			Animator.ani_size (main_mesh, touch_size, "btn_size", 0.05f, null);
			Selected = true;
        } else if (!sel && this.Selected) {
			Animator.ani_size(main_mesh, 1.0f, "btn_size", 0.05f, null);
			Selected = false;
        }
    }

        public void scene_update()
        {
            GLMesh mesh = null;

            // The world point sits at the chart region's top latitude and 90% of the way across
            // its longitude span, e.g. lon_min 170 and lon_max 180 give 179; with no primary
            // chart, world_loc keeps its previous value.
            if (world_tied) {
                Chart chart = Charting.primary_chart ();
                if (chart != null) {
					LLRegion region = chart.region;
					this.world_loc = 
						new LLPointD(chart.region.lat_max,
							(region.lon_min + 0.9 * (region.lon_max - region.lon_min)));
                }
                mesh = Meshing.sprite_mesh ();
                Meshing.createSprite (mesh, world_loc, 44.0f);
            } else {
                mesh = Meshing.view_mesh (frame_only);
                Meshing.createView (mesh);
            }
            setup_textures(mesh);

			if (main_mesh != null)
				drawables.Remove (main_mesh);
			main_mesh = mesh;
			// Each call replaces the previous mesh in drawables, so only the current mesh counts
			// for hit testing.
			AddDrawable(mesh);
        }

        public void apply_images(string name1, string name2)
        {
			apply_images (name1, name2, 0.75f, 0.75f);
        }

		public void apply_images(string name, string name1, string name2)
		{
			apply_images (name, name1, name2, 0.75f, 0.75f);
		}
		public void apply_images(string name, string name1, string name2, float scale1, float scale2)
		{
			tex_name = name;
			apply_images (name1, name2, scale1, scale2);
		}

        /// <summary>
        /// A scale of 0 leaves the earlier scale in place, so a caller can change only the image
        /// names.
        /// </summary>
        public void apply_images(string name1, string name2, float scale1, float scale2)
        {
            tex1_name = name1;
            tex2_name = name2;

            if (scale1 != 0) tex1_scale = scale1;
            if (scale2 != 0) tex2_scale = scale2;
        }

        //---------------------------------------------------------------------------------
        public void setup_textures(GLMesh mesh)
        {
            // The default is written back into tex_name, so it also holds for every later call.
            if (tex_name == null) {
                tex_name = "menu_blank_plain.png";		//only for buttons with tex1, tex2 defined
            }			
            UIImage img_base = UIImage.FromFile(tex_name);

            // Without tex1_name the mesh shows the base image alone. Otherwise tex1, and tex2 when
            // tex2_name is set, are the base image combined with each button image at its scale,
            // and switch_tex picks between them.
            if (tex1_name == null) {
                mesh.texture = new GLTexture(img_base);
            } else {
                UIImage img_button = UIImage.FromFile(tex1_name);
				UIImage img_combo = ImageUtil.button_image (img_base.Size, img_base, img_button, this.tex1_scale);
                this.tex1 = new GLTexture(img_combo);
				mesh.texture = this.tex1;

                if (tex2_name != null) {
                    img_button = UIImage.FromFile(tex2_name);
					img_combo = ImageUtil.button_image (img_base.Size, img_base, img_button, this.tex2_scale);
                    this.tex2 = new GLTexture(img_combo);
                }
            }
        }

        public void switch_tex(bool sel)
        {
			main_mesh.texture = sel ? this.tex2 : this.tex1;
        }

		public override void Visit(List<GLMesh> draw_list)
		{
			base.Visit(draw_list);				//button animation
		}

	public override bool PointInside (CGPoint pt2D, LLPointD ptLL, double timestamp)
	{
			if (world_tied) {
				//Real world point, pixel size taken from zoom
				double pixel_size = 0.1 / TouchMove.instance.display_scale;

				Vector3d r1 = Meshing.ll_to_xyz (ptLL);
				Vector3d r2 = Meshing.ll_to_xyz (this.world_loc);

				if (MathStd.dist_pt_pt(r1, r2) < pixel_size) {
					return true;
				}
			} else {
				foreach (GLMesh msh in drawables) {
					//Test single and double using exact mesh frame, doubles effectively means pixel area centered on center
					if (msh.layer_Frame.Contains (pt2D))
						return true;
				}
			}
			return false;
		}

		//--------------------------------------------------------------------------------------------------------------------
		//  Popped Sliding animations

		public void AnimateSlideIn(float x1, float x2, float y, float dt, Action cb)
		{
			main_mesh.layer_Position = new CGPoint (x1, y);
			POPBasicAnimation anim = this.AnimateProperty (this.main_mesh, "meshPosition", 
				new POPValue(new CGPoint(x2, y)), "ani_rect2", cb);
 
			// The duration works out to 0.7 s, and the start is delayed by dt seconds from the
			// current media time.
			anim.duration = 2.5f - 1.8f;					//pop
			anim.beginTime = CoreAnimation.CAAnimation.CurrentMediaTime() + dt;	
		}
			
		public void SlideX(float x1, float x2, float y, string name, Action cb)
		{
			// Both rectangles keep frame_only's size and differ only in origin; the frame is
			// snapped to rect1 before animating so the slide starts from x1.
			CGRect rect1 = new CGRect ((nfloat)x1, (nfloat)y, this.frame_only.Width, this.frame_only.Height);
			CGRect rect2 = new CGRect ((nfloat)x2, (nfloat)y, this.frame_only.Width, this.frame_only.Height);
			main_mesh.layer_Frame = rect1;
			POPBasicAnimation anim = this.AnimateProperty (this.main_mesh, "meshFrame", 
				new POPValue(rect2), "ani_rect2", 
				() => {
					cb ();						
				});
		}

		public void SlidePopX(float x1, float x2, float y, string name, Action cb)
		{
			CGRect rect1 = new CGRect ((nfloat)x1, (nfloat)y, this.frame_only.Width, this.frame_only.Height);
			CGRect rect2 = new CGRect ((nfloat)x2, (nfloat)y, this.frame_only.Width, this.frame_only.Height);
			main_mesh.layer_Frame = rect1;
			POPBasicAnimation anim = this.AnimateProperty (this.main_mesh, "meshFrame", 
				new POPValue(rect2), "ani_rect2", () => {
					// The pop-out runs only once the slide has finished, and cb is called after
					// the pop-out's own completion.
					AnimatePopOut (main_mesh, name, () => {
						cb ();						
					});
				});
		}

		//----------------------------------------------------------------------------------
		//  Jump animations
		public void animate_back(CGPoint pt)
		{
			POPBasicAnimation anim = this.AnimateProperty (this.main_mesh, "meshPosition", new POPValue (pt), "ani_rect2", null);
			anim.duration = 0.200f;
			anim.beginTime = CoreAnimation.CAAnimation.CurrentMediaTime () + 0;			
		}

		CGRect offset_by_gl_velocity(CGRect rect, CGPoint vx)
		{
			// The rectangle moves by a third of vx, e.g. vx (30, -9) offsets it by (10, -3).
			CGPoint vx2 = new CGPoint (vx.X / 3, vx.Y / 3);
			rect.Offset (vx2);
			return rect;
		}
	}
}
