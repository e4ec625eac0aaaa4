/*
 * Provides degree and radian conversion and MView, a view tree whose nodes may carry a native
 * UIView, a GL view and a list of GL meshes. Visit gathers meshes depth-first into one draw list.
 * HitTest and HitObject walk subviews in list order to find a touch target. Touch callbacks fan
 * out to attached gestures, and property and pop animations are handed to Animator. The UIView
 * extension attaches an MView's native part to UIKit and its GL part to the scene controller's
 * view tree.
 */
using System;
using System.Collections.Generic;
using UIKit;
using CoreGraphics;
using LordaRel.C2D;
using OBLADOR;

namespace LordaRel.IOSLib
{
	public static class NumericExtensions
	{
	    public static double ToRadians(this double val)
	    {
	        // For example, 180 degrees gives pi, and 90 gives pi over 2.
	        return (Math.PI / 180.0) * val;
	    }
	
	    public static double ToDegrees(this double val) 
	    {
	        // Pi gives 180, and 1 radian gives about 57.3 degrees.
	        return val * 180.0 / Math.PI;
	    }
	}

}

namespace LordaRel.IOSLib
{
	public class MEvent {}
	public class MView : ITouchDelegate, LordaRel.C2D.ICCTouchDelegate
	{
		// UINative
		public UIView nv; // native
		public OvView gv; // glview

		public MView superview;
		public List<MView> subviews;
		/// <summary>
		/// Meshes are drawn in list order, so index 0 is drawn first and ends up beneath later
		/// meshes.
		/// </summary>
		public List<GLMesh> drawables; // centr-space

		public bool native;
		public bool animating_out;

		/// <summary>
		/// Atlases kept here are visited after all subviews, so their meshes follow every child's
		/// in the draw list.
		/// </summary>
		public List<MAtlas> extras2;

		public CGRect _frame_only_temp; // dont care enough to look into why this will only get set right if its public
		public CGRect frame_only { get { return _frame_only_temp; } set { _frame_only_temp = value; } }

		public bool object_graph; // vs scenegraph
		public bool _UserInteractionEnabled;
		public bool _ObjectInteractionEnabled;
		public bool SelfNoEventMatch;

		public List<MGesture> gestures;

		public LLRegion ll_frame; // hack, but much better performance on offline (usually hidden) layers
		
		public bool dbg_flag;
		
		/// <summary>
		/// This constructor leaves drawables and subviews null; they are created on the first add.
		/// </summary>
		public MView(bool native)
		{
			this.native = native;
		}
		/// <summary>
		/// The parameterless constructor marks the view native and creates an empty drawables list
		/// at once.
		/// </summary>
		public MView() {
			native = true;
			drawables = new System.Collections.Generic.List<GLMesh>();
		}

		/// <summary>
		/// Setting either value turns on every ancestor that was off and marks it SelfNoEventMatch.
		/// Hit tests can then reach this view through them, while those ancestors never match
		/// themselves. For example, enabling a leaf under a disabled parent and grandparent leaves
		/// both ancestors enabled but unmatchable.
		/// </summary>
		public bool UserInteractionEnabled { get { return _UserInteractionEnabled; } set 
			{ 
				_UserInteractionEnabled = value;
				for (var s=superview; s!=null; s=s.superview)
				{
					if (!s._UserInteractionEnabled) 
					{
						s._UserInteractionEnabled = true;
						s.SelfNoEventMatch = true;
					}
				}
				
			} 
		}
		public bool ObjectInteractionEnabled { get { return _ObjectInteractionEnabled; } set { _ObjectInteractionEnabled = value; } }
		public bool Hidden { 
			// Non-native views always report visible, and setting Hidden on them is ignored.
			get { return native ? nv.Hidden : false; } 
			set 
			{ 
				if (native)
				{
					nv.Hidden = value;
				}
			} 
		}

		public void child_events_only()
		{
			// The view takes part in hit tests so its children can be found, but it is never
			// returned itself.
			this.UserInteractionEnabled = true;
			this.SelfNoEventMatch = true;
		}

		public void RemoveFromSuperview()
		{
			// The native view leaves the UIKit hierarchy, and the GL mesh is removed from the
			// scene through Background. After both steps nv and gv are null, so the node always
			// leaves its superview when it has one.
			if (nv != null) 
			{
				nv.RemoveFromSuperview();
				nv = null;
			}
			if (gv != null)
			{
				Background.instance.scene_change(new RemDrawableReq(gv.mesh));
				gv = null;
			}
			
			if (nv == null && gv == null && superview != null) 
			{
				superview.RemoveSubview(this);
			}
		}
		public void RemoveSubview(MView xv)
		{
			this.subviews.Remove(xv);
			// The superview link is cleared even when xv was not in the list.
			xv.superview = null;
		}
		private void PopulateSubviews()
		{
			if (subviews != null) return;
			subviews = new System.Collections.Generic.List<MView>();
		}
		public void AddSubview(MView xv)
		{
			if (xv == null) return;

			// The check looks at the child's native view and this view's GL view. It only logs,
			// and the child is still added.
			if (xv.nv != null || gv != null)
			{
				Log.imsg("****** VIEW ADD COMMENTED ?? *****");
			}
				
			PopulateSubviews();
			// Appended children are drawn over earlier siblings by Visit but are hit-tested after
			// them.
			this.subviews.Add(xv);
			xv.superview = this;
		}
		public void InsertSubview(MView xv)
		{
			if (xv == null) return;
			// Unlike AddSubview, these cases return without adding. A child inserted at index 0 is
			// drawn beneath its siblings yet wins hit tests first.
			if (xv.nv != null || gv != null) return;
			PopulateSubviews();
			this.subviews.Insert(0, xv);
			xv.superview = this;
		}
		public void InsertDrawable(GLMesh mesh)
		{
			_AddDrawable(mesh, false);
		}
		public void AddDrawable(GLMesh mesh)
		{
			_AddDrawable(mesh, true);
		}
		private void _AddDrawable(GLMesh mesh, bool topmost)
		{
			if (this.drawables == null) drawables = new System.Collections.Generic.List<GLMesh>();
			// Each mesh is uploaded before it joins the list. Topmost appends the mesh; otherwise
			// it goes to index 0, beneath the rest.
			mesh.mesh_upload(false);
			if (topmost) {
				this.drawables.Add(mesh);
			} else {
				this.drawables.Insert(0, mesh);
			}
		}
		public void AddDrawable(MMesh mmesh)
		{
			// The meshes are appended in the order held by the MMesh.
			foreach (GLMesh mesh in mmesh.meshes)
			{
				AddDrawable(mesh);
			}
		}
		public void AddDrawable(MAtlas matlas)
		{
			// Atlases go to a separate list and are drawn through their own draw_visit, not as
			// plain drawables.
			if (extras2 ==  null) extras2 = new List<MAtlas>();
			extras2.Add(matlas);
		}
		public void RemoveDrawable(GLMesh mesh)
		{
			// Meshes not in the list are ignored, so gl_done runs only for meshes this view holds.
			if (drawables == null || !drawables.Contains(mesh)) return;
			mesh.gl_done();
			this.drawables.Remove(mesh);
		}
		public void RemoveDrawable(MMesh mmesh)
		{
			if (mmesh == null || mmesh.meshes == null) return;
			foreach (GLMesh mesh in mmesh.meshes)
			{
				RemoveDrawable(mesh);
			}
		}
		
		public void Render() {}
		/// <summary>
		/// The order is: own meshes, then each subview recursively, then atlases. A parent's meshes
		/// therefore precede its children's, and a mesh without a viewport gets a new one before
		/// Animator applies viewport animation.
		/// </summary>
		public virtual void Visit(System.Collections.Generic.List<GLMesh> draw_list) 
		{
			if (this.drawables != null)
			{
				foreach (GLMesh mesh in this.drawables)
				{
					if (mesh.viewport == null) mesh.viewport = new Viewport();
					mesh.viewport = mesh.viewport; // caused refresh OR no-refresh ??? to happen
					Animator.instance.apply_viewport_animation(mesh.viewport, mesh);
					draw_list.Add(mesh);
				}
			}
			if (this.subviews != null)
			{
				foreach (MView xv in subviews)
				{
					xv.Visit(draw_list);
				}
			}
			if (this.extras2 != null)
			{
				foreach (MAtlas atlas in extras2)
				{
					atlas.draw_visit(draw_list);
				}
			}
			
		}

		public virtual MView HitTest(CGPoint pt2D, LLPointD ptLL, double timestamp)
		{
			// Views open to object interaction are excluded here and are reached through HitObject
			// instead.
			if (this.UserInteractionEnabled == false) return null;
			if (this.ObjectInteractionEnabled == true) return null;
			
			if (this.dbg_flag) Log.imsg("Debug Flag hit");
			
			if (this.PointInside(pt2D, ptLL, timestamp) == false) return null;
			
			if (this.subviews != null)
			{
				// The first subview in list order that matches wins. Only when none does is this
				// view returned, and not even then if it is SelfNoEventMatch.
				foreach (var xv in subviews)
				{
					var match = xv.HitTest(pt2D, ptLL, timestamp);
					if (match != null) return match;
				}
			}
			return (this.SelfNoEventMatch == true) ? null : this; 
		}

		public virtual MView HitObject(CGPoint pt2D, LLPointD ptLL, double timestamp)
		{
			// Unlike HitTest, this descends into children whatever their object flag. It returns a
			// view only if that view has ObjectInteractionEnabled set and is not SelfNoEventMatch.
			if (this.UserInteractionEnabled == false) return null;
			
			if (this.dbg_flag) Log.imsg("Debug Flag hit");
			
			if (this.PointInside(pt2D, ptLL, timestamp) == false) return null;
			
			if (this.subviews != null)
			{
				foreach (var xv in subviews)
				{
					var match = xv.HitObject(pt2D, ptLL, timestamp);
					if (match != null) return match;
				}
			}
			if (this.ObjectInteractionEnabled == false) return null;
			return (this.SelfNoEventMatch == true) ? null : this; 
		}

		// this is the result of a successful HitObject
		public virtual void ObjectEnable() {}

		public virtual void ObjectTapped() {}

		// ie. @2x frontier plane not inside a single 'QUAD'... 
		public virtual bool PointInside(CGPoint pt, LLPointD ptLL, double timestamp) { return true; }
		
		public virtual void TouchesBegan(List<MTouch> touches) {}
		public virtual void TouchesMoved(List<MTouch> touches) {}
		public virtual void TouchesEnded(List<MTouch> touches) {}
		public virtual void TouchesCancelled(List<MTouch> touches) {}
		
		public void RegisterWithTouchDispatcher() {}

		public virtual void TouchesBegan(List<LordaRel.C2D.CCTouch> touches) {}
		public virtual void TouchesMoved(List<LordaRel.C2D.CCTouch> touches) {}
		public virtual void TouchesEnded(List<LordaRel.C2D.CCTouch> touches) {}
		public virtual void TouchesCancelled(List<LordaRel.C2D.CCTouch> touches) {}

		public virtual bool TouchBegan(MTouch touch, double timestamp)
		{
				if (dbg_flag) Log.imsg("AA");
				if (this.gestures != null)
				{
					// Gestures receive the touch in the order they were added. The method returns
					// true whatever they do.
					foreach (var gesture in gestures)
					{
						gesture.TouchBegan(touch, timestamp);
					}
					var svc = SceneVC.instance.View as SceneViewUI;
					if (svc != null)
					{
					}
				}
				Log.imsg("NewTouch BEGIN");
				return true; 
		}
		public virtual void TouchMoved(MTouch touch, double timestamp)
		{
				if (this.gestures != null)
				{
					foreach (var gesture in gestures)
					{
						gesture.TouchMoved(touch, timestamp);
					}
					var svc = SceneVC.instance.View as SceneViewUI;
					if (svc != null)
					{
					}
				}
				Log.imsg("NewTouch MOVE");
		}
		public virtual void TouchEnded(MTouch touch, double timestamp)
		{
				if (this.gestures != null)
				{
					foreach (var gesture in gestures)
					{
						gesture.TouchEnded(touch, timestamp);
					}
				}
				Log.imsg("NewTouch END");
		}
		
		/// <summary>
		/// The priority always reads 1, and assignments are discarded.
		/// </summary>
		public virtual int TouchPriority { get { return 1; } set {} }
		
		#region Scalability
		public virtual void scale_changed(bool pinched) {}
		public virtual void move_changed () {}
		public float scale_alpha(float scale, float show) {
			// Hide defaults to 1.5 times show, so show 2 fades out by scale 3.
			return scale_alpha(scale, show, show * 1.5f);
		}
		public float scale_alpha(float scale, float show, float hide) {
			// Alpha falls linearly from 1 at scale show to 0.01 at scale hide, clamped at both
			// ends. With show 2 and hide 3: scale 2.5 gives 0.5, scale 1 clamps to 1, and scale 4
			// clamps to 0.01.
			return MinMax(0.01f, (hide - scale) / (hide - show), 1f);
		}
		public float MinMax(float min, float val, float max) {
			// This clamps val into the range min to max. If min exceeds max, the result is min.
			return Math.Max(min, Math.Min(val, max));
		}
		public float scale_alpha_inv(float scale, float show, float hide) {
			// This mirrors scale_alpha. With show 2 and hide 3, scale 2.5 gives 0.5 and scale 3.2
			// clamps to 1.
			return MinMax(0.01f, 1f - (hide - scale) / (hide - show), 1f);
		}
		#endregion

		#region Animation
		public void AnimateProperty(CoreAnimation.CALayer layer, string property, POPValue value, string name, Action cb) {
			Animator.instance.Animate(layer, property, value, name, cb);
		}
		public void AnimateProperty(UIKit.UIView view, string property, POPValue value, string name, Action cb) {
			Animator.instance.Animate(view, property, value, name, cb);
		}
		public POPBasicAnimation AnimateProperty(GLMesh mesh, string property, POPValue value, string name, Action cb) {
			return Animator.instance.Animate(mesh, property, value, name, cb);
		}
		public void AnimateProperty(MMesh mmesh, string property, POPValue value, string name, Action cb) {
			Animator.instance.Animate(mmesh, property, value, name, cb);
		}
		#endregion Animation
		

		public void AddGestureRecognizer(MGesture g)
		{
			// The order of adding sets the order in which the touch callbacks reach gestures.
			if (this.gestures == null) this.gestures = new List<MGesture>();
			this.gestures.Add(g);
		}

		public virtual void AnimatePopIn(GLMesh mesh, string key, float delay, Action cb)
		{
			if (mesh == null) return;
			// Alpha goes from 0.01 to 1 and size from 0.2 to 1, both over 0.15 seconds and both
			// delayed by the same amount. Only the size animation calls cb.
			var ani = Animator.ani_alpha(mesh, 0.01f, 1f, key+"_alpha", 0.15f, null);
			ani.beginTime = CoreAnimation.CAAnimation.CurrentMediaTime() + delay;
			ani = Animator.ani_size(mesh, 0.2f, 1f, key+"_size", 0.15f, cb);
			ani.beginTime = CoreAnimation.CAAnimation.CurrentMediaTime() + delay;
		}
		
		public virtual void RemoveMaybeAnimate(GLMesh mesh, string key, bool animate, Action cb)
		{
			// Without animation, cb runs immediately. With animation, cb runs when the pop-out
			// size animation completes. A null mesh with animate true returns without calling cb.
			if (animate)
			{
				AnimatePopOut(mesh, key, cb);
			}
			else
			{
				cb();
			}
		}
		
		public virtual void AnimatePopOut(GLMesh mesh, string key, Action cb)
		{
			if (mesh == null) return;
			// The mesh fades to 0.01 in 0.12 seconds while growing to twice its size in 0.15
			// seconds. The longer size animation carries cb.
			var ani = Animator.ani_alpha(mesh, 0.01f, key+"_alpha", 0.12f, null);
			ani = Animator.ani_size(mesh, 2f, key+"_size", 0.15f, cb);
		}
		
		public virtual void AnimateShrink(GLMesh mesh, string key, Action cb)
		{
			if (mesh == null) return;
			var ani = Animator.ani_alpha(mesh, 0.01f, key+"_alpha", 0.12f, null);
			// Like AnimatePopOut, but the mesh shrinks to size 0.01 instead of growing.
			ani = Animator.ani_size(mesh, 0.01f, key+"_size", 0.15f, cb);
		}
			
		public virtual void AnimateSelected(GLMesh mesh, string key, Action cb)
		{
			if (mesh == null) return;
			// A quick 0.05 second grow to 1.4 marks selection. The semi-selected and unselected
			// states animate over 0.2 seconds to 1.1 and 1.
			var ani = Animator.ani_size(mesh, 1.4f, key+"_size", 0.05f, cb);
		}

		public virtual void AnimateSemiSelected(GLMesh mesh, string key, Action cb)
		{
			if (mesh == null) return;
			var ani = Animator.ani_size(mesh, 1.1f, key+"_size", 0.2f, cb);
		}
		
		public virtual void AnimateUnselected(GLMesh mesh, string key, Action cb)
		{
			if (mesh == null) return;
			var ani = Animator.ani_size(mesh, 1f, key+"_size", 0.2f, cb);
		}

		public virtual void AnimateSizePulse(GLMesh mesh, string key, Action cb)
		{
			if (mesh == null) return;
			// The mesh grows to 1.1 in 0.1 seconds. On completion, the finished animation under
			// the same key is removed before a second 0.1 second animation returns it to 1.0, and
			// cb runs only after that.
			var ani = Animator.ani_size(mesh, 1.1f, key+"_size", 0.1f, () => { 
				mesh.pop_removeAnimationForKey(key+"_size");
				Animator.ani_size(mesh, 1.00f, key+"_size", 0.1f, () => {
					cb();
				});
			});
		}

	}

}

namespace LordaRel.IOSLib
{
	public static class MyExtensions
	{
		public static void AddSubview(this UIView uiview, MView xv)
		{
			if (xv == null) return;
			// Both parts are handled when present. The native view goes into uiview and marks the
			// scene dirty. The GL part registers the MView with the scene controller's view rather
			// than uiview, flags the mesh as view-owned, updates it and adds it to drawables.
			if (xv.nv != null)
			{
				uiview.AddSubview(xv.nv);
				SceneController.scene_dirty = true;
			}
			if (xv.gv != null)
			{
				SceneController.instance.view.AddSubview(xv);
				xv.gv.view_owns_mesh = true;
				xv.gv.scene_update();
				// xv.drawables is null when xv was built with MView(bool), so it is created here.
				if (xv.drawables == null) xv.drawables = new System.Collections.Generic.List<GLMesh>();
				xv.drawables.Add(xv.gv.mesh);
			}
		}
	}
}
