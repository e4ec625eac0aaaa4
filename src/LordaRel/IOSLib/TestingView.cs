/*
 * Test view that lets a user drag and flick a mesh. A long press toggles the pan recognizer and
 * scales the mesh to 1.1 or back to 1. While pan is on, dragging moves the frame of gv.mesh with
 * the finger, and release starts a short ease-out flick in the direction of the smoothed velocity;
 * when the flick completes, pan turns off and the mesh scales back to 1. The tap recognizer is
 * built but starts disabled, and rType chooses how the drawn mesh is created.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using LordaRel.C2D;

using OBLADOR;

using System.Timers;

namespace LordaRel.IOSLib
{
	public class TestingView : MView {
		public static int rType = 2;
		// Values of rType that TestingController tests: 0 makes the button an OvAnyView.
		public static class RUN_TYPE { public const int NATIVE = 0, INLABELSCROLL = 2; }
		private MPanGesture g1; 
		private MTapGesture g2;
		private MLongTapGesture g3;

		public CGRect start_frame;
		GLMesh main_mesh;

		public TestingView(CGRect frame)  {
			frame_only = frame;

			g1 = new MPanGesture(g => {
				if (g.State == MGestureState.Began) {
					start_frame = gv.mesh.layer_Frame;
					flick_init();
				} else if (g.State == MGestureState.Changed) {
					CGRect r = start_frame;
					// The offset is applied to the frame from touch-down, not to the last
					// position, so each move places the mesh at the start frame plus the total
					// translation.
					r.Offset(transform_point(g.cur_point - g.start_point));
					gv.mesh.layer_Frame = r;
				} else if (g.State == MGestureState.Ended) {
					flick_run(offset_by_gl_velocity(gv.mesh.layer_Frame, g.velocity));
				} 	
			});
			AddGestureRecognizer(g1);
			g1.Enabled = false;

			g2 = new MTapGesture(g => {
				Log.imsg("tapped me");

				g1.Enabled = !g1.Enabled;
				size_run(g1.Enabled ? 1.1f : 1f);
			});
			AddGestureRecognizer(g2);
			g2.Enabled = false;

			g3 = new MLongTapGesture(g => {
				Log.imsg("tapped me");

				g1.Enabled = !g1.Enabled;
				size_run(g1.Enabled ? 1.1f : 1f);
			});
			AddGestureRecognizer(g3);
		}

		public void scene_update_wrapper() {
			if (rType == 0) {
				gv = new OvAnyView();
			} else if (rType == 1) {
				scene_update();
			} else if (rType == 2) {
				scene_update();
			} else {
				GLMesh m = Meshing.view_mesh();
				Meshing.createView(m, new CGSize(64,64));
			}

			UserInteractionEnabled = true;
		}

		public void scene_update() {
			GLMesh m = null;
			if (rType == 1) {
				m = (GLMesh)Meshing.sprite_mesh();

				LLPointD ll = SceneController.geometric3D_to_ll(TouchSelect.stored_loc);
				Meshing.createSprite(m, ll, 64);
			} else if (rType == 2) {
				m = Meshing.view_mesh();
				Meshing.createView(m, frame_only.Size);
			} else {
				m = Meshing.view_mesh();
				m.view_aligned = true;
				Meshing.createView(m, frame_only.Size);
			}

			// The created mesh is kept in main_mesh, which animate_in moves when gv is not an
			// OvAnyView.
			m.texture = new GLTexture("menu.png");
			main_mesh = m;
			AddDrawable(m);
		}

		public override void Visit(List<GLMesh> draw_list) {
			base.Visit(draw_list);
		}

		/// <summary>
		/// Hit-tests against the frames of the drawables rather than the view's own frame; a point
		/// inside any drawable counts as inside.
		/// </summary>
		public override bool PointInside(CGPoint pt2D, LLPointD ptLL, double timestamp) {
			foreach (var d in drawables) {
				if (d.layer_Frame.Contains(pt2D)) {
					return true;
				}
			}
			return false;
		}

		public void animate_in(float x1, float x2, float y)
		{
			// Both rects keep the size of frame_only and the same y, so the animation slides
			// horizontally from x1 to x2.
			CGRect r1 = new CGRect(x1, y, frame_only.Width, frame_only.Height);
			CGRect r2 = new CGRect (x2, y, frame_only.Width, frame_only.Height);

			OvAnyView oao = gv as OvAnyView;
			if (oao != null) {
				oao.Frame = r1;
				AnimateProperty(gv.mesh, "meshFrame", new POPValue(r2), "ani_rect2", null);
			} else {
				main_mesh.layer_Frame = r1;
				AnimateProperty(main_mesh, "meshFrame", new POPValue(r2), "ani_rect2", null);
			}
		}

		public void flick_init() {
			if (gv == null || gv.mesh == null) {
				return;
			}

			string key = "flick_it";
			// Removing any flick still on the mesh at touch-down makes flick_run build a new
			// animation with flick_complete as its delegate, instead of retargeting an old one.
			gv.mesh.pop_removeAnimationForKey(key);
		}

		public void flick_run(CGRect rect)
		{
			string key = "flick_it";
			POPBasicAnimation ani = gv.mesh.pop_animationForKey(key) as POPBasicAnimation;
			if (ani == null) {
				ani = POPBasicAnimation.animationWithPropertyNamed("meshFrame");
				ani.timingFunction = new POPTimingFunction(POPTimingType.EaseOut);
				ani.duration = 0.2f;
				// The animation stays on the mesh after finishing, so a later call with the same
				// key finds it and continues from its current value.
				ani.removedOnCompletion = false;
				ani.Delegate = new AniDoneDelegate(flick_complete);
			} else {
				ani.fromValue = ani.currentValue;
			}

			ani.toValue = new POPValue(rect);
			gv.mesh.pop_addAnimation(ani, key);
		}

		public void flick_complete() {
			g1.Enabled = false;
			// Clearing the retained size animation first makes size_run create a fresh one toward
			// 1.0.
			size_init();
			size_run(1.0f);
		}

		public void size_init() {
			if (gv == null || gv.mesh == null) {
				return;
			}

			string key = "size_it";
			gv.mesh.pop_removeAnimationForKey(key);
		}

		public void size_run(float scale)
		{
			string key = "size_it";
			POPBasicAnimation ani = gv.mesh.pop_animationForKey(key) as POPBasicAnimation;
			if (ani == null) {
				ani = POPBasicAnimation.animationWithPropertyNamed("meshScale");
				ani.timingFunction = new POPTimingFunction(POPTimingType.EaseOut);
				ani.duration = 0.1f;
				ani.removedOnCompletion = false;
				ani.Delegate = new AniDoneDelegate(delegate {
					Log.imsg("Size done");
				});
			} else {
				Log.imsg("REUSED ANI!!");
				ani.fromValue = ani.currentValue;
			}

			ani.toValue = new POPValue(new CGPoint(scale,scale));
			gv.mesh.pop_addAnimation(ani, key);
		}

		CGRect offset_by_gl_velocity(CGRect rect, CGPoint vx) {
			// A third of the velocity is added to the position, so velocity (300, -90) moves the
			// frame by (100, -30); rect is a struct copy, so the caller's rect is unchanged.
			CGPoint vx2 = new CGPoint(vx.X / (nfloat)3, vx.Y / (nfloat)3);
			rect.Offset(vx2);
			return rect;
		}

		CGPoint transform_point(LordaRel.C2D.CCPoint pt) {
			return new CGPoint(pt.X, pt.Y);
		}

	}
}
