/*
 * Shows a gesture test panel: a native UIKit view and one or two TestingView instances laid over
 * the scene. It also defines MButton, an MView drawn as an OpenGL mesh, and MButtonGestures, which
 * turns its pan events into taps and tracked slides. MTouch keeps a touch's current, previous and
 * first view points together with lat/lon conversions of them. TestingController is a single
 * shared instance whose toggle builds or tears down the test views, depending on whether the_gv is
 * set. MButton must have run scene_update before anything that reads main_mesh, which includes
 * selection, texture switching, slides and its gesture handler.
 */
using System;
using System.Collections.Generic;

using System.Linq;

using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using UIKit;
using CoreLocation;



using OpenTK;
using OpenTK.Graphics.ES20;

using SharpCompress.Common;


namespace LordaRel.IOSLib {
	/// <summary>
	/// Each SetTouchInfo call refreshes both the view point and its lat/lon via Coord.View2D_to_LL,
	/// shifting the previous values back one step.
	/// </summary>
	public class MTouch {
		int m_nId;
		C2D.CCPoint m_point;
		C2D.CCPoint m_prevPoint;
		C2D.CCPoint m_startPoint;
		/// <summary>
		/// Set only by the first SetTouchInfo call. The constructors leave it unset, so
		/// StartLocationInView returns the default point until then.
		/// </summary>
		bool m_startPointCaptured;
		LLPointD m_llPoint, m_llPrevPoint;

		/// <summary>
		/// Only half of this offset is applied. With offset (20,10) and input (100,50),
		/// SetTouchInfo stores (110,55).
		/// </summary>
		public C2D.CCPoint xy_offset;

		public MTouch() : this(0, 0, 0) { }
		public MTouch(int id, float x, float y) {
			this.m_nId = id;
			this.m_point = new C2D.CCPoint(x, y);
			this.m_prevPoint = m_point;
			this.m_llPoint = Coord.View2D_to_LL(x, y);
			this.m_llPrevPoint = m_llPoint;
		}

		public C2D.CCPoint LocationInView {
			get {
				return m_point;
			}
		}
		public C2D.CCPoint StartLocationInView {
			get {
				return m_startPoint;
			}
		}
		public C2D.CCPoint PreviousLocationInView {
			get {
				return m_prevPoint;
			}
		}
		public int Id {
			get {
				return m_nId;
			}
		}

		public void SetTouchInfo(int id, float x, float y) {
			// The offset is added before both the view point and the lat/lon point are stored, so
			// both include it.
			x += xy_offset.X / 2; y += xy_offset.Y / 2;
			this.m_nId = id;
			// On the first call the previous point becomes the point given to the constructor.
			this.m_prevPoint = m_point;
			m_point.X = x;
			m_point.Y = y;
			if (!m_startPointCaptured) {
				this.m_startPoint = m_point;
				m_startPointCaptured = true;
			}
			this.m_llPrevPoint = m_llPoint;
			this.m_llPoint = Coord.View2D_to_LL(x, y);
		}

		public LLPointD Location {
			get { return m_llPoint; }
		}

	}


	public class TestingController {
		public static TestingController instance;
		public UIView View;

		public TestingViewN the_nv;
		public TestingView the_gv, the_gv2;

		public TestingController() {
		}

		/// <summary>
		/// A later call keeps the existing instance but switches it to the new parent view and
		/// rebuilds its subviews.
		/// </summary>
		public static void Create(UIView vw) {
			if (instance == null) {
				instance = new TestingController();
			}
			instance.View = vw;
			instance.SetupViews();
		}

		/// <summary>
		/// Each view is removed from its superview before it is replaced, so repeated calls do not
		/// stack copies. the_gv2 is created in every case but attached only when rType is
		/// INLABELSCROLL.
		/// </summary>
		public void SetupViews() {

			var csz = SceneController.glport_size_px;
			int size = 80;

			if (the_nv != null) the_nv.RemoveFromSuperview();
			the_nv = new TestingViewN();
			View.AddSubview(the_nv);

			if (the_gv != null) the_gv.RemoveFromSuperview();
			the_gv = new TestingView(new CGRect(0, 0, size, size));
			// In the NATIVE case the_gv goes into the controller's UIView. Otherwise it goes into
			// the scene controller's view, after scene_update rather than scene_update_wrapper.
			if (TestingView.rType == TestingView.RUN_TYPE.NATIVE) {
				the_gv.scene_update_wrapper();
				the_gv.animate_in(-size, 200, csz.height - 100 - size);
				View.AddSubview(the_gv);
			}
			else {
				the_gv.scene_update();
				the_gv.animate_in(-size, 200, csz.height - 100 - size);
				SceneController.instance.view.AddSubview(the_gv);
			}


			if (the_gv2 != null) the_gv2.RemoveFromSuperview();
			the_gv2 = new TestingView(new CGRect(0, 0, size, size));
			if (TestingView.rType == TestingView.RUN_TYPE.INLABELSCROLL) {
				the_gv2.scene_update();
				// the_gv2's x arguments are measured from the right edge (csz.width), where
				// the_gv's start at -size on the left. Both use the y value csz.height - 100 -
				// size.
				the_gv2.animate_in(csz.width, csz.width - size - 200, csz.height - 100 - size);
				SceneController.instance.view.AddSubview(the_gv2);
			}

		}


		/// <summary>
		/// Nulls each field as well as detaching it, because toggle uses the_gv == null to decide
		/// to rebuild.
		/// </summary>
		public void reset() {
			if (the_nv != null) {
				the_nv.RemoveFromSuperview();
				the_nv = null;
			}
			if (the_gv != null) {
				the_gv.RemoveFromSuperview();
				the_gv = null;
			}
			if (the_gv2 != null) {
				the_gv2.RemoveFromSuperview();
				the_gv2 = null;
			}
		}

		/// <summary>
		/// The first call only creates the controller, which already builds the views. Later calls
		/// alternate between reset and SetupViews.
		/// </summary>
		public static void toggle() {
			if (instance == null) {
				Create(ExtraUI.instance.View);
				return;
			}
			if (instance.the_gv != null) {
				instance.reset();
			}
			else {
				instance.SetupViews();
			}
		}

	}//TestingController


	public class TestingNative {
		public TestingNative() { }
	}



}//LordaRel.IOSLib



namespace LordaRel.IOSLib
{

	public class TestingViewN : UIView {
		UIPanGestureRecognizer move_gesture;
		UITapGestureRecognizer tap_gesture;
		/// <summary>
		/// Static, so it holds the first label of the most recently built TestingViewN.
		/// </summary>
		static UILabel a_btn;

		public TestingViewN() {
			setup_native(); SetupMove(); animate_in();
		}

		public void setup_native() {

			var v = this;

			v.BackgroundColor = UIColor.Red;
			// animate_in replaces this frame right away, starting at x 0 and animating to
			// (200,200).
			v.Frame = new CGRect(200, 200, 100, 100);
			v.Alpha = 0.7f;
			v.Layer.CornerRadius = 4;

			var btn = new UILabel();
			btn.Text = "Testing Gestures";
			btn.TextColor = UIColor.White;
			btn.Frame = new CGRect(10, 10, 200-20, 200-20);
			v.AddSubview(btn);
			a_btn = btn;

			btn = new UILabel(new CGRect(10, 60, 200 - 20, 200-20));
			btn.Text = "Native UIView";
			btn.TextColor = UIColor.White;
			v.AddSubview(btn);

			btn = new UILabel(new CGRect(10, 90, 200 - 20, 200-20));
			btn.Text = "vs OpenGL (circle)";
			btn.TextColor = UIColor.White;
			v.AddSubview(btn);


		}

		void SetupMove() {

			move_gesture = new UIPanGestureRecognizer((UIPanGestureRecognizer g) => {
				if (!hacked) {
					hacked = true;
				}
				// Began cancels any flick still running, so a new drag is not fought by the
				// previous frame animation.
				if (g.State == UIGestureRecognizerState.Began) { flick_init(); }
				else if (g.State == UIGestureRecognizerState.Changed) {

					var L = (UILabel)a_btn;
					var cp = g.View.Center;
					var tn = g.TranslationInView(g.View);
					g.View.Center = new CGPoint(cp.X + tn.X, cp.Y + tn.Y);
					// Clearing the translation makes the next Changed event report only the new
					// increment. Without it the center would move by the running total each time.
					g.SetTranslation(CGPoint.Empty, g.View);
					 
					OBLADOR.Log.imsg("VIEW FRAME = {0}", g.View.Frame);
				}
				else if (g.State == UIGestureRecognizerState.Ended) {
					// The release velocity, divided by 5, sets where the flick ends. A velocity of
					// (500,-250) moves the frame by (100,-50).
					flick_run(offset_by_native_velocity(this.Frame, g.VelocityInView(g.View)));
				}
			});
			this.AddGestureRecognizer(move_gesture);
			// Dragging starts disabled, and only a tap turns it on.
			move_gesture.Enabled = false;


			tap_gesture = new UITapGestureRecognizer((UITapGestureRecognizer g) => {
				// Each tap flips dragging and scales the view to 1.5 when it is on and 1.0 when it
				// is off.
				move_gesture.Enabled = !move_gesture.Enabled;
				size_run(move_gesture.Enabled ? 1.5f : 1.0f);
			});
			this.AddGestureRecognizer(tap_gesture);


		}


		void animate_in() {
			var r1 = new CGRect(0, 200, 100, 100);
			var r2 = new CGRect(200, 200, 100, 100);
			Frame = r1;
			Animator.instance.Animate(this, "view.frame", new POPValue(r2), "ani_rect1", null);
		}

		static bool hacked;
		public void size_init() {}
		/// <summary>
		/// Reuses the animation stored under "size_it2" when one exists, starting from its
		/// currentValue so a retarget does not jump. New ones are created with removedOnCompletion
		/// false.
		/// </summary>
		public void size_run(float scale) {
			var key = "size_it2";
			var m = this.Layer.pop_animationForKey(key) as POPBasicAnimation;
			if (m == null) {
				m = POPBasicAnimation.animationWithPropertyNamed("scaleXY");
				m.timingFunction = new POPTimingFunction(POPTimingType.EaseOut);
				m.duration = 0.1f;
				m.removedOnCompletion = false;
				m.Delegate = new AniDoneDelegate(() => {
				});
			}
			else {
				OBLADOR.Log.imsg("REUSED ANI!!");
				m.fromValue = m.currentValue;
			}

			m.toValue = new POPValue(new CGPoint(scale, scale));
			Layer.pop_addAnimation(m, key);

		}
		public void flick_init() {
			this.Layer.pop_removeAnimationForKey("flick_it2");
		}
		/// <summary>
		/// Animates the view frame to rect over 0.2 s with ease-out. Completion calls
		/// flick_complete, and a reused animation continues from its current value.
		/// </summary>
		public void flick_run(CGRect rect) {
			var key = "flick_it2";
			var m = this.pop_animationForKey(key) as POPBasicAnimation;

			if (m == null) {
				m = POPBasicAnimation.animationWithPropertyNamed("view.frame");
				m.timingFunction = new POPTimingFunction(POPTimingType.EaseOut);
				m.duration = 0.2f;
				m.removedOnCompletion = false;
				m.Delegate = new AniDoneDelegate(()=>{ flick_complete(); });
			}
			else {
				m.fromValue = m.currentValue;
			}
			m.toValue = new POPValue(rect);
			this.pop_addAnimation(m, key);
		}
		/// <summary>
		/// After a flick, dragging locks again and the view returns to scale 1. The next tap
		/// re-enables dragging at 1.5.
		/// </summary>
		public void flick_complete() {
			move_gesture.Enabled = false;

			size_init(); size_run(1);
		}

		CGRect offset_by_native_velocity(CGRect rect, CGPoint vx) {

			var vn = new CGPoint(vx.X / 5, vx.Y / 5);
			rect.Offset(vn);
			return rect;

		}

	}//TestingViewN

}//namespace LordaRel.IOSLib


namespace LordaRel.IOSLib
{
	/// <summary>
	/// Drawn either as a screen rectangle built from frame_only or, when world-tied, as a 44-unit
	/// sprite at world_loc. Gestures are connected in both constructors.
	/// </summary>
	public class MButton : MView {
		public MButtonGestures gesture;

		public CGRect start_frame;
		public GLMesh main_mesh;
		public GLMesh bg_mesh; 
		public GLMesh status_mesh;

		public Action<MButton> TouchUpInside;
		public Action<MButton, int> SlideUpUpdate;
		public Action<MButton, int> SlideUpAction;

		bool world_tied;
		public LLPointD world_loc;
		public float Alpha;


		public bool gesture_active = false;
		public string tex1_name, tex2_name, bg1_name, bg2_name;
		public GLTexture tex1, tex2; public float tex1_scale, tex2_scale;
		public bool touch_active, expecting_image, Selected;
		/// <summary>
		/// 256 slices make a full status ring. segments_prev holds the last drawn count so
		/// set_status can skip unchanged values.
		/// </summary>
		const int segments_total = 256; int segments_prev = 0;
		public float touch_size = 1.1f;

		/// <summary>
		/// The getter reads main_mesh only. The setter writes whichever of main_mesh and
		/// status_mesh exist.
		/// </summary>
		public CGRect layer_XFrame { 
			get { return main_mesh.layer_XFrame; }
			set { 
				if (main_mesh != null) main_mesh.layer_XFrame = value;
				if (status_mesh != null) status_mesh.layer_XFrame = value;
			}
		}


		public MButton(CGRect frame) {
			this.frame_only = frame;
			gestures_init();
			UserInteractionEnabled = true;
		}
		/// <summary>
		/// Using this constructor makes the button world-tied whatever the argument.
		/// </summary>
		public MButton(bool world) {
			world_tied = true;
			gestures_init();
			UserInteractionEnabled = true;
		}

		public void gestures_init() {
			gesture = new MButtonGestures(this);
			gesture.Connect();
		}

		/// <summary>
		/// Animates only on a change of state, over 0.05 s, to touch_size (default 1.1) or back to
		/// 1.
		/// </summary>
		public void Select(bool sel) {
			if (sel && !Selected) {
				Animator.ani_size(main_mesh, touch_size, "btn_size", 0.05f, null);
				Selected = true;
			}
			else if (Selected && !sel) {
				Animator.ani_size(main_mesh, 1, "btn_size", 0.05f, null);
				Selected = false;
			}
		}

		public void scene_update() {
			GLMesh mesh = null;
			if (world_tied) {
				var chart = Charting.primary_chart();
				if (chart != null) {
					var LLR = chart.region;
					// Placed at the chart's maximum latitude, 90% of the way across its longitude
					// span. For lon_min 0 and lon_max 100 that is lon 90. With no primary chart,
					// the old world_loc is used.
					this.world_loc = new LLPointD(chart.region.lat_max, LLR.lon_min + 0.90 * (LLR.lon_max - LLR.lon_min));
				}
                mesh = Meshing.sprite_mesh();
                Meshing.createSprite(mesh, world_loc, 44);
			}
			else {
				mesh = Meshing.view_mesh(this.frame_only);
				Meshing.createView(mesh);
			}
			setup_textures(mesh);
			main_mesh = mesh;
            AddDrawable(mesh);
		}//scene_update

		/// <summary>
		/// Both scales default to 0.75.
		/// </summary>
		public void foreground_images(string name1, string name2) { foreground_images(name1, name2, 0.75f, 0.75f); }
		public void foreground_images(string name1, string name2, float scale1, float scale2) {
			tex1_name = name1;
			tex2_name = name2;
			// A zero scale keeps the previous scale.
			if (scale1 != 0) tex1_scale = scale1;
			if (scale2 != 0) tex2_scale = scale2;
		}
		public void expect_image() {
			expecting_image = true;
		}
		public void foreground_image(string name) { foreground_image(name, 1); }
		/// <summary>
		/// Returns early when the name is unchanged. Otherwise it clears expecting_image and
		/// rebuilds textures on main_mesh, so scene_update must have run.
		/// </summary>
		public void foreground_image(string name, float scale) {
			if (tex1_name == name) { return; }

			tex1_name = name; tex1_scale = scale;

			expecting_image = false;
			setup_textures(main_mesh);
		}
		/// <summary>
		/// Does nothing while an image is expected. The background defaults to
		/// menu_blank_plain.png. Without tex1_name the mesh shows the plain background. Otherwise
		/// the mesh shows tex1, the first foreground composited on bg1. tex2 is built from
		/// tex2_name on bg2, or on bg1 when bg2 is unset.
		/// </summary>
		public void setup_textures(GLMesh mesh) {
			UIImage u1 = null, u2 = null;

			if (!expecting_image) {
				if (bg1_name == null) bg1_name = "menu_blank_plain.png";
				u1 = UIImage.FromFile(bg1_name);
				if (tex1_name == null) {
					mesh.texture = new GLTexture(u1, false);
				}
				else {
					if (bg2_name == null) { u2 = u1; }
					else { u2 = UIImage.FromFile(bg2_name); }

					var fore_image = UIImage.FromFile(tex1_name);
                    var result_image = ImageUtil.button_image(u1.Size, u1, fore_image, tex1_scale);
					tex1 = new GLTexture(result_image, false);
					mesh.texture = tex1;

					if (tex2_name != null) {
						fore_image = UIImage.FromFile(tex2_name);
						result_image = ImageUtil.button_image(u2.Size, u2, fore_image, tex2_scale);
						tex2 = new GLTexture(result_image, false);
					}
				}//primary
			}//not expecting
		}//setup_textures
		/// <summary>
		/// tex2 stays null when no second foreground image was set.
		/// </summary>
		public void switch_tex(bool sel) {
			main_mesh.texture = sel ? tex2 : tex1;
		}
		public void background_image(string bg) {
			bg1_name = bg;
		}
		public void background_images(string bg1, string bg2) {
			bg1_name = bg1; bg2_name = bg2;
		}

		public override void Visit(List<GLMesh> draw_list) {
			// Only the global menu button refreshes its status ring from Charting.prcc_status, and
			// it does so on every visit before drawing.
			if (this == SceneController.globalMenuButton) {
				set_status(Charting.prcc_status);
			}
			base.Visit(draw_list);
		}


		public override bool PointInside(CGPoint pt2D, LLPointD ptLL, double timestamp) {
			if (world_tied) {
				// For world-tied buttons the hit radius is 0.1 divided by the display scale, so a
				// scale of 2 gives 0.05 between the projected points. For other buttons, any
				// drawable whose frame contains the point counts as a hit.
				var EPS = 0.1 / TouchMove.instance.display_scale;
				var p1 = Meshing.ll_to_xyz(ptLL);
				var p2 = Meshing.ll_to_xyz(this.world_loc);
				if (XP.MathStd.dist_pt_pt(p1, p2) < EPS) { return true; }
			} else {
				foreach (GLMesh drawme in this.drawables) {
					if (drawme.layer_Frame.Contains(pt2D)) { return true; }
				}
			}
			return false;
		}


		public void AnimateSlideIn(nfloat x1, nfloat x2, nfloat  y, nfloat dt, Action cb) {
			AnimateSlideIn((float) x1, (float) x2, (float) y, (float) dt, cb);
		}
		/// <summary>
		/// Jumps to x1 at once, then animates to x2 over 0.7 s, starting dt seconds from now.
		/// </summary>
		public void AnimateSlideIn(float x1, float x2, float  y, float dt, Action cb) {
			main_mesh.layer_Position = new CGPoint(x1, y);
			var m = AnimateProperty(main_mesh, "meshPosition", new POPValue(new CGPoint(x2, y)), "ani_rect2", cb);
			m.duration = 0.7f;
			m.beginTime = CAAnimation.CurrentMediaTime() + dt;

		}

		/// <summary>
		/// Keeps frame_only's size. cb is invoked without a null check, so callers must pass one.
		/// </summary>
		public void SlideX(float x1, float x2, float  y, string name, Action cb) {
			var startR = new CGRect((nfloat)x1, (nfloat)y, frame_only.Width, frame_only.Height);
			var endR = new CGRect((nfloat)x2, (nfloat)y, frame_only.Width, frame_only.Height);

			main_mesh.layer_Frame = startR;
			var m = AnimateProperty(main_mesh, "meshFrame", new POPValue(endR), "ani_rect2", () => {
				cb();
			});
		}
		/// <summary>
		/// Runs AnimatePopOut with name after the slide ends, then calls cb.
		/// </summary>
		public void SlidePopX(float x1, float x2, float  y, string name, Action cb) {
			var startR = new CGRect((nfloat)x1, (nfloat)y, frame_only.Width, frame_only.Height);
			var endR = new CGRect((nfloat)x2, (nfloat)y, frame_only.Width, frame_only.Height);

			main_mesh.layer_Frame = startR;
			var m = AnimateProperty(main_mesh, "meshFrame", new POPValue(endR), "ani_rect2", () => {
				AnimatePopOut(main_mesh, name, () => { cb(); });
			});
		}

		/// <summary>
		/// Returns the button to pt over 0.2 s. MButtonGestures uses it after a tracked drag.
		/// </summary>
		public void animate_back(CGPoint pt) {
			var m = base.AnimateProperty(main_mesh, "meshPosition", new POPValue(pt), "ani_rect2", null);
			m.duration = 0.2f;
			m.beginTime = CAAnimation.CurrentMediaTime();
		}

		CGRect offset_by_gl_velocity(CGRect rect, CGPoint vx) {

			// Velocity is scaled by a third: (300,-150) becomes an offset of (100,-50).
			var vn = new CGPoint(vx.X / 3, vx.Y / 3);
			rect.Offset(vn);
			return rect;

		}

		public void set_status(float pct) {
			// pct runs on a 0–100 scale. For example 50 gives (256*50)/100 = 128 segments, and an
			// unchanged count returns without rebuilding.
			var segs = (int) ((segments_total * pct) / 100f);
			if (segs == segments_prev) { return; }

			GLTexture tex;
			if (status_mesh != null) { 
				tex = status_mesh.texture;
				RemoveDrawable(status_mesh); status_mesh = null; 
			}
			else { 
				// Only the first call loads trackX.png, flagged never_remove. Later calls carry
				// the old mesh's texture over to the new one.
				tex = new GLTexture("trackX.png"); tex.never_remove = true;
			}
			var mesh = Meshing.view_mesh(frame_only);
			circle_mesh(mesh, segs, pct);

			if (status_mesh != null) {
				status_mesh.upload_offsets(mesh.offsets);
			}
			else {
				mesh.texture = tex; mesh.use_indices = false;
				// tied_parent links the ring to main_mesh.
				status_mesh = mesh; status_mesh.tied_parent = main_mesh;
				AddDrawable(status_mesh);
			}
		}
		/// <summary>
		/// Emits pairs of vertices, one on radius r and one on 0.85r, centred at (r,-r) in mesh
		/// coordinates and starting at (r,0). r is half the mesh bounds height. Outer points use
		/// texture v 0.9 and inner points v 0.1.
		/// </summary>
		void circle_mesh(GLMesh mesh, int segs, float pct) {

			segments_prev = segs;
			var rect = mesh.my_Bounds.Size;
			var r = rect.Height / 2;
			var dx = 6.2831852 / segments_total;
			var c1 = Math.Cos(dx); var s1 = Math.Sin(dx);

			var x1 = (0) + 0f;
			var y1 = (float)((-r) * 1f);
			var x0 = x1;
			var y0 = (float)((-r) * 0.85f);

			// Runs one pair more than the slice count so the last slice is closed. At pct 50, i
			// runs up to 128, which gives 129 pairs.
			for (int i = 0; i < (segments_total * pct / 100f) + 1; i++) {

				mesh.vertices.Add(new Vector3d(r + x1, -(r + y1), 0)); mesh.texpts.Add(new Vector2(0.5f, 0.9f));
				mesh.vertices.Add(new Vector3d(r + x0, -(r + y0), 0)); mesh.texpts.Add(new Vector2(0.5f, 0.1f));

				// Rotates both points by 2π/256 each step. The old x values are kept because the
				// new y needs them.
				var x1p = x1; x1 = (float)(c1 * x1 - s1 * y1);
				var y1p = y1; y1 = (float)(s1 * x1p + c1 * y1);
				var x0p = x0; x0 = (float)(c1 * x0 - s1 * y0);
				var y0p = y0; y0 = (float)(s1 * x0p + c1 * y0);
			}

		}

	}//MButton

}//LordaRel.IOSLib


namespace LordaRel.IOSLib {

	/// <summary>
	/// Turns MPanGesture states into a small state machine. A short press within range counts as a
	/// tap, and movement after a hold (or at once when track_only is set) becomes tracking. The
	/// handler reads btn.main_mesh, so the button's scene_update must have run.
	/// </summary>
	public class MButtonGestures {
		private MButton btn;
		private MPanGesture gesture;

		private bool tap_wanted, small_exceeded, pause_exceeded;
		public bool track_horiz = false, track_vert = false, track_only = false;
		bool tracking;
		CGPoint move_start;
		C2D.CCPoint start_point;
		DateTime start_time;

		public MButtonGestures(MButton button) {
			btn = button;
			gesture = new MPanGesture((MPanGesture g) => {

				if (g.State == MGestureState.Began) {
					// Selected is cleared first so the Select(true) that follows always animates
					// to touch_size.
					btn.Selected = false; btn.gesture_active = true;
					tap_wanted = true; small_exceeded = pause_exceeded = false;
					this.tracking = false;

					btn.Select(tap_wanted);
					start_point = g.cur_point;
					start_time = DateTime.Now;

				}
				else if (g.State == MGestureState.Changed) {
					tap_wanted = is_tap_wanted(g.cur_point);
					// small_exceeded stays true once set, so a hold only starts tracking if the
					// finger never left the small radius.
					small_exceeded = small_exceeded || !is_small_move(g.cur_point);
					pause_exceeded = DateTime.Now > start_time.AddMilliseconds(200);

					if (!tracking) {
						var is_trackable = track_horiz || track_vert;
						if (is_trackable) {
							// Tracking starts only when horizontal or vertical tracking is
							// enabled. It starts at once with track_only, or otherwise after 200
							// ms without leaving the small radius.
							if (track_only ||
								(!track_only && pause_exceeded && !small_exceeded)) {
								tracking = true;
								move_start = btn.main_mesh.layer_Position;
							}
						}
					}
					if (tracking) {
						tap_wanted = false;
						var pt = (g.cur_point - start_point);

						CGPoint pt_cg;
						if (track_vert) {
							// In vertical mode positive Y offsets are clamped to zero, so the
							// button moves only toward smaller Y.
							if (pt.Y > 0) { pt.Y = 0; }
							pt_cg = new CGPoint(move_start.X, move_start.Y + (nfloat)pt.Y);
						}
						else if (track_horiz) {
							pt_cg = new CGPoint(move_start.X + (nfloat)pt.X, move_start.Y);
						}
						else {
							pt_cg = new CGPoint(move_start.X + (nfloat)pt.X, move_start.Y + (nfloat)pt.Y);
						}
						btn.main_mesh.layer_Position = pt_cg;
						if (btn.SlideUpUpdate != null) btn.SlideUpUpdate(btn, Math.Abs((int) pt.Y));
					}

					btn.Select(tap_wanted);
					if (tap_wanted) { OBLADOR.Log.imsg("btn changed"); }
				}
				else if (g.State == MGestureState.Ended) {
					tap_wanted = is_tap_wanted(g.cur_point);
					// Once tracking has begun, the gesture never counts as a tap.
					if (tracking) { tap_wanted = false; }

					btn.gesture_active = false; btn.Select(false);
					if (tap_wanted && btn.TouchUpInside != null) { btn.TouchUpInside(btn); }
					if (tracking) {
						// The overlay state is read before and after SlideUpAction. If the action
						// opened an overlay the return point is 100 smaller in Y, and if it closed
						// one, 100 larger.
						var b4 = SceneVC.instance.showingAnOverlay();

						var pt = g.cur_point - start_point;

						if (btn.SlideUpAction != null) btn.SlideUpAction(btn, Math.Abs((int) pt.Y));
						var p2 = move_start;
						var af = SceneVC.instance.showingAnOverlay();

						if (af && !b4) { p2 = new CGPoint(p2.X, p2.Y - 100); }
						if (!af && b4) { p2 = new CGPoint(p2.X, p2.Y + 100); }

						btn.animate_back(p2);
					}
				}
			});

		}

		bool is_tap_wanted(C2D.CCPoint pt) {

			var rect = btn.main_mesh.layer_Frame;
			// The threshold is three times main_mesh's frame width, so a width of 60 gives 180.
			if (XP.MathStd.dist2_pt_pt(start_point, pt) > (double) (rect.Width * 3)) { return false; }
			return true;
		}
		bool is_small_move(C2D.CCPoint pt) {
			var rect = btn.main_mesh.layer_Frame;
			// The threshold is half of main_mesh's frame width, so a width of 60 gives 30.
			if (XP.MathStd.dist2_pt_pt(start_point, pt) > (double) (rect.Width / 2)) { return false; }
			return true;
		}


		/// <summary>
		/// Called from MButton.gestures_init, which both constructors run.
		/// </summary>
		public void Connect() {
			btn.AddGestureRecognizer(gesture);
			gesture.Enabled = true;
		}

	}//MButtonGestures
}//LordaRel.iOSLib
