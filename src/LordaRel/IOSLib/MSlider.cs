/*
 * A GL-drawn view with the same mesh, texture, hit-test and slide-animation code as MScrollView,
 * fixed to a frame or tied to a geographic point on the primary chart. gestures_init attaches no
 * recognizer, so Select, animate_back and switch_tex here run only when other code calls them.
 * scene_update must run before Select or any animation, because they all act on main_mesh, which
 * scene_update creates and swaps into drawables.
 */
using System;
using System.Collections.Generic;

using OpenTK;
using OpenTK.Graphics.ES11;
using OpenTK.Graphics;

using Foundation;
using CoreGraphics;
using UIKit;

using LordaRel.XP;
using OBLADOR;

using FenneRo;

namespace LordaRel.IOSLib
{
	public class MSlider : MView
	{
		MButton handle;

		public MButtonGestures gesture;
		public CGRect start_frame;
        public GLMesh main_mesh;
		public Action<MButton> TouchUpInside;

		/// <summary>
		/// The bool constructor sets this true whatever value it is given; the CGRect constructor
		/// leaves it false and uses frame_only instead.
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

		public MSlider (CGRect frame)					//not world
		{
			this.frame_only = frame;
			gestures_init ();

			UserInteractionEnabled = true;
		}
			
		public MSlider (bool world)						//world
		{
			world_tied = true;
			gestures_init ();

			UserInteractionEnabled = true;
		}

		public void gestures_init()
		{
		}

		/// <summary>
		/// Scales main_mesh to touch_size (1.1 by default) or back to 1.0 over 0.05 s, and only
		/// when Selected actually changes.
		/// </summary>
		public void Select(bool sel)
		{
			if (sel && !this.Selected) {						
				Animator.ani_size (main_mesh, touch_size, "btn_size", 0.05f, null);
				Selected = true;
			} else if (!sel && this.Selected) {
				Animator.ani_size (main_mesh, 1.0f, "btn_size", 0.05f, null);
				Selected = false;
			}
		}

		public void scene_update()
		{
			GLMesh mesh = null;

			// Longitude is placed at 90% of the region's span from lon_min, e.g. lon_min -10 and
			// lon_max 10 give 8, at the region's maximum latitude; a null primary chart leaves
			// world_loc as it was.
			if (world_tied) {
				Chart chart = Charting.primary_chart ();
				if (chart != null) {
					LLRegion region = chart.region;
					this.world_loc =
						new LLPointD (chart.region.lat_max,
							(region.lon_min + 0.9 * (region.lon_max - region.lon_min)));
				}
				mesh = Meshing.sprite_mesh ();
				Meshing.createSprite (mesh, world_loc, 44.0f);
			} else {
				mesh = Meshing.view_mesh (frame_only);
				Meshing.createView (mesh);
			}
			setup_textures (mesh);

			if (main_mesh != null)
				drawables.Remove (main_mesh);
			main_mesh = mesh;
			// Each call replaces the previous mesh in drawables, so only the current mesh takes
			// part in PointInside.
			AddDrawable(mesh);
		}

		public void apply_images(string name1, string name2)
		{
			apply_images (name1, name2, 0.75f, 0.75f);
		}

		/// <summary>
		/// The three-name form also sets the base image and uses the default scale of 0.75 for both
		/// button images.
		/// </summary>
		public void apply_images(string name, string name1, string name2)
		{
			apply_images (name, name1, name2, 0.75f, 0.75f);
		}
		public void apply_images(string name, string name1, string name2, float scale1, float scale2)
		{
			tex_name = name;
			apply_images (name1, name2, scale1, scale2);
		}

		public void apply_images(string name1, string name2, float scale1, float scale2)
		{
			tex1_name = name1;
			tex2_name = name2;

			// A zero scale keeps the previous value, so only non-zero scales replace what is
			// stored.
			if (scale1 != 0) tex1_scale = scale1;
			if (scale2 != 0) tex2_scale = scale2;
		}

		//---------------------------------------------------------------------------------
		public void setup_textures(GLMesh mesh)
		{
			// Once defaulted, tex_name stays set for every later scene_update.
			if (tex_name == null) {
				tex_name = "menu_blank_plain.png";		//only for buttons with tex1, tex2 defined
			}			
			UIImage img_base = UIImage.FromFile(tex_name);

			if (tex1_name == null) {
				mesh.texture = new GLTexture(img_base);
			} else {
				UIImage img_button = UIImage.FromFile(tex1_name);
				UIImage img_combo = ImageUtil.button_image (img_base.Size, img_base, img_button, this.tex1_scale);
				this.tex1 = new GLTexture(img_combo);
				mesh.texture = this.tex1;

				// tex2 is built only when tex2_name is set; when it is unset, tex2 keeps whatever
				// value it already had.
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
				// Any drawable whose layer_Frame contains the screen point counts as a hit.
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
 
			// 2.5 - 1.8 gives a 0.7 s slide, started dt seconds after the current media time.
			anim.duration = 2.5f - 1.8f;					//pop
			anim.beginTime = CoreAnimation.CAAnimation.CurrentMediaTime() + dt;	
		}
			
		public void SlideX(float x1, float x2, float y, string name, Action cb)
		{
			CGRect rect1 = new CGRect ((nfloat)x1, (nfloat)y, this.frame_only.Width, this.frame_only.Height);
			CGRect rect2 = new CGRect ((nfloat)x2, (nfloat)y, this.frame_only.Width, this.frame_only.Height);
			// The frame is set to the start rectangle first, so the animation runs from x1 to x2
			// at height y with frame_only's size.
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
					AnimatePopOut (main_mesh, name, () => {
						cb ();						
					});
				});
		}

		//----------------------------------------------------------------------------------
		//  Jump animations
		public void animate_back(CGPoint pt)
		{
			// A 0.2 s move of main_mesh to pt, with no completion callback.
			POPBasicAnimation anim = this.AnimateProperty (this.main_mesh, "meshPosition", new POPValue (pt), "ani_rect2", null);
			anim.duration = 0.200f;
			anim.beginTime = CoreAnimation.CAAnimation.CurrentMediaTime () + 0;			
		}

		CGRect offset_by_gl_velocity(CGRect rect, CGPoint vx)
		{
			CGPoint vx2 = new CGPoint (vx.X / 3, vx.Y / 3);
			rect.Offset (vx2);
			return rect;
		}
	}
}
