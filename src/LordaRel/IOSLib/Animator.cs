/*
 * Wraps a POP-style animation engine, reached through POPAnimator.sharedAnimator, so that meshes,
 * mesh groups and arbitrary objects can be animated by property and key, and adds a per-frame
 * tick. The constructor publishes the Animator through the static instance. Animate() is called
 * each frame: it advances the view singletons and then runs deferred actions whose time has come
 * from AnimateAction's static list. apply_viewport_animation sets a viewport to the full GL port
 * and derives its alpha from the drawable's timed fade-in or fade-out state. The helper methods
 * reuse an animation already registered under the key when there is one, set its target, duration
 * and completion delegate, and register it through AnimationExtensions, which log exceptions from
 * the shared animator instead of passing them to callers.
 */
using System;
using System.Collections.Generic;
using OBLADOR;
using LordaRel.XP;

namespace LordaRel.IOSLib
{
	/// <summary>
	/// Base class whose update and completion hooks do nothing; subclasses override the ones they
	/// need.
	/// </summary>
	public class CustomAnimation
	{
		public CustomAnimation ()
		{
			
		}

		public virtual void animationUpdate(int t)
		{
		}

		public virtual void animationComplete()
		{
			
		}
	}

	public class Animator
	{
		/// <summary>
		/// Assigned by the constructor, so it refers to whichever Animator was constructed last.
		/// </summary>
		public static Animator instance;
		List<GLMesh> animation_list;

		/// <summary>
		/// Pulse state shared by every drawable that is animating but neither fading in nor out.
		/// Each step is 1/900: rising adds 2/900 per call, so going from 0 to past 1 takes about
		/// 450 calls, and falling subtracts 10/900 per call, so coming back below 0 takes about 90
		/// calls.
		/// </summary>
		float vis_alpha = 0f; float vis_dalpha = 1.0f/900f;

		public Animator ()
		{
			instance = this;
			animation_list = new List<GLMesh> ();
		}

		/// <summary>
		/// Per-frame tick: view animations advance first, then due deferred actions run. OvAnyView
		/// is skipped while it is hidden.
		/// </summary>
		public void Animate()
		{
			if (OvAnimatedView.instance != null)
				OvAnimatedView.instance.animate ();
			if (OvAnyView.instance != null && !OvAnyView.instance.hidden)
				OvAnyView.instance.animate ();			

			Animator.AnimateAction.Sweep ();

			foreach (var yy in animation_list)
			{
			}
		}

		/// <summary>
		/// Starts the hide animation and queues the action, which runs in a later Animate call once
		/// Sweep finds it due.
		/// </summary>
		public void AnimateOut(GLMesh drawable, Action action)
		{
			drawable.animate_hide2 ();
			AnimateAction.deleteLater (drawable, action);
		}

		/// <summary>
		/// The viewport always covers the whole GL port. Alpha is then chosen in a fixed order: a
		/// positive drawable Alpha wins, then an expired animation is finished, then a running
		/// animation is interpolated, and otherwise alpha is 0.
		/// </summary>
		public void apply_viewport_animation(Viewport vis, GLMesh drawable)
		{
			var full_frame = true;
			if (full_frame)
			{
				var gl = SceneController.glport_size_px;
				vis.w = gl.width;
				vis.h = gl.height;
				vis.LowerLeft = new ivec2 (0, 0);
				vis.glport_xsize = new ivec2 (gl.width, gl.height);
				vis.Orientation = SceneController.instance.touch_move.orientation ();
				vis.full_recalculate = true;	
			}
			vis.transform_only = true;

			// A positive Alpha is copied even while a timed animation runs, so the expiry check
			// below is reached only when Alpha is 0 or less.
			if (drawable.Alpha > 0) {
				vis.animatedAlpha = drawable.Alpha;				
			}
			else if (drawable.animating && drawable.animate_end < DateTime.Now) {
				drawable.animating = false;
				if (drawable.animate_in) {
					drawable.animate_in = false;
					if (drawable.animate_complete != null)
						drawable.animate_complete ();
				}
				if (drawable.animate_out) {
					drawable.animate_out = false;
					if (drawable.animate_complete != null)
						drawable.animate_complete ();
				}
			}
			else if (drawable.animating) {
				float a = 0f;
				// Progress is elapsed time divided by total time. For example, with a start at 0
				// ms, an end at 500 ms and now at 250 ms, the progress is 0.5: fade-out yields
				// 0.5, and fade-in passes 0.5 through a sine ease-in, clamped at 1.
				double total = (drawable.animate_end - drawable.animate_start).TotalMilliseconds;
				if (drawable.animate_in) {				
					a = OBLADOR.Easing.EaseIn ((DateTime.Now - drawable.animate_start).TotalMilliseconds / total, OBLADOR.EasingType.Sine);
					if (a > 1)
						a = 1;
				} else if (drawable.animate_out) {
					// Linear fade from 1 down to 0, clamped so it cannot go negative after the end
					// time.
					a = (float)(1 - (DateTime.Now - drawable.animate_start).TotalMilliseconds / total);
					if (a < 0)
						a = 0;
				} else {
					// The value returned is read before the step, so it can briefly overshoot 1 or
					// drop below 0 by one step before the direction flips.
					a = vis_alpha;
					if (vis_alpha > 1 && vis_dalpha > 0)
						vis_dalpha *= -1;
					if (vis_alpha < 0 && vis_dalpha < 0)
						vis_dalpha *= -1;
					if (vis_dalpha < 0)
						vis_alpha += vis_dalpha * 10;
					else
						vis_alpha += vis_dalpha * 2;
				}
				vis.animatedAlpha = a;
			}
			else
				vis.animatedAlpha = 0f;
		}

		public void try_pop_animation()
		{
			TouchSelect.instance.toggle_route ();
		}

		public void ani_constructs()
		{
		}
		/// <summary>
		/// Looks up an existing animation using property as the key. If there is none, it creates
		/// one for that property with a 1 s duration that is kept after it completes. A reused
		/// animation keeps whatever duration it already had.
		/// </summary>
		public POPBasicAnimation initViewAnimation (object vl, string property)
		{
			POPBasicAnimation anim = vl.pop_animationForKey (property) as POPBasicAnimation;
			if (anim == null) {
				anim = POPBasicAnimation.animationWithPropertyNamed (property);
				anim.duration = 1f;
				anim.removedOnCompletion = false;
			}

			return anim;
		}

		/// <summary>
		/// When cb is null, a reused animation keeps any delegate it already had. The animation is
		/// registered under name, while the lookup uses property, so reuse depends on callers
		/// passing the same string for both.
		/// </summary>
		public void Animate(object vl, string property, POPValue value, string name, Action cb)
		{
			var anim = initViewAnimation (vl, property);

			if (cb != null)
				anim.Delegate = new AniDoneDelegate (cb);
			anim.toValue = value;
			vl.pop_addAnimation (anim, name);
		}

		/// <summary>
		/// Mesh counterpart of initViewAnimation, with the same reuse rules.
		/// </summary>
		public POPBasicAnimation initMeshAnimation (GLMesh mesh, string property)
		{
			POPBasicAnimation anim = mesh.pop_animationForKey (property) as POPBasicAnimation;
			if (anim == null) {
				anim = POPBasicAnimation.animationWithPropertyNamed (property);
				anim.duration = 1f;
				anim.removedOnCompletion = false;
			}

			return anim;
		}
		static bool cur_big = true;

		/// <summary>
		/// Returns the registered animation so callers can adjust it further.
		/// </summary>
		public POPBasicAnimation Animate(GLMesh mesh, string property, POPValue value, string name, Action cb)
		{
			var anim = initMeshAnimation (mesh, property);
			 
			if (cb != null)
				anim.Delegate = new AniDoneDelegate (cb);
			anim.toValue = value;
			mesh.pop_addAnimation (anim, name);

			return anim;
		}


		/// <summary>
		/// Each submesh gets its own animation with the same target and key. cb is attached only to
		/// the first mesh's animation, so it is not duplicated per mesh. With no meshes, nothing is
		/// added and cb is never attached.
		/// </summary>
		public void Animate(MMesh mmesh, string property, POPValue value, string name, Action cb)
		{	
			var first = true;
			foreach (var mesh in mmesh.meshes) {
				var anim = initMeshAnimation (mesh, property);

				if (first && cb != null)
					anim.Delegate = new AniDoneDelegate (cb);
				first = false;
				anim.toValue = value;
				mesh.pop_addAnimation (anim, name);
			}
		}


		public static void ani_init(GLMesh mesh, string key)
		{
			AnimationExtensions.pop_removeAnimationForKey(mesh, key);
		}

		/// <summary>
		/// Sets a uniform starting scale at once through view_Transform, replacing any previous
		/// transform, then animates to val2.
		/// </summary>
		public static POPBasicAnimation ani_size(GLMesh mesh, float val1, float val2, string key, float duration, Action cb)
		{
			mesh.view_Transform = OpenTK.Matrix4.Scale (val1);
			return ani_size (mesh, val2, key, duration, cb);
		}

		/// <summary>
		/// A new animation drives meshScale with ease-out. An existing one restarts from its
		/// current value, so retargeting mid-flight continues without a jump. The scale is packed
		/// into a CGPoint with equal x and y.
		/// </summary>
		public static POPBasicAnimation ani_size(GLMesh mesh, float val, string key, float duration, Action cb)
		{
			var anim = mesh.pop_animationForKey (key) as POPBasicAnimation;
			if (anim == null) {
				anim = POPBasicAnimation.animationWithPropertyNamed ("meshScale");
				anim.timingFunction = new POPTimingFunction (POPTimingType.EaseOut);
				anim.removedOnCompletion = false;
			} else {
				anim.fromValue = anim.currentValue;
			}

			anim.duration = duration;
			anim.toValue = new POPValue (new CoreGraphics.CGPoint (val, val));
			if (cb != null)
				anim.Delegate = new AniDoneDelegate (cb);
			mesh.pop_addAnimation (anim, key);	


			return anim;
		}


		/// <summary>
		/// Sets the starting Alpha at once, then animates to val2.
		/// </summary>
		public static POPBasicAnimation ani_alpha(GLMesh mesh, float val1, float val2, string key, float duration, Action cb)
		{
			mesh.Alpha = val1;
			return ani_alpha (mesh, val2, key, duration, cb);
		}

		/// <summary>
		/// Same reuse pattern as ani_size, but it drives meshAlpha with ease-in and uses a scalar
		/// target.
		/// </summary>
		public static POPBasicAnimation ani_alpha(GLMesh mesh, float val, string key, float duration, Action cb)
		{
			var anim = mesh.pop_animationForKey (key) as POPBasicAnimation;
			if (anim == null) {
				anim = POPBasicAnimation.animationWithPropertyNamed ("meshAlpha");
				anim.timingFunction = new POPTimingFunction (POPTimingType.EaseIn);
				anim.removedOnCompletion = false;
			} else {
				anim.fromValue = anim.currentValue;
			}

			anim.duration = duration;
			anim.toValue = new POPValue (val);
			if (cb != null)
				anim.Delegate = new AniDoneDelegate (cb);
			mesh.pop_addAnimation (anim, key);	

			return anim;
		}
		/// <summary>
		/// Sets a starting rotation of val1 radians about Z as the whole view_Transform, discarding
		/// any scale set earlier, then animates.
		/// </summary>
		public static void ani_custom(GLMesh mesh, float val1, float val2, string key, float duration, Action cb)
		{
			mesh.view_Transform = OpenTK.Matrix4.CreateRotationZ(val1);
			ani_custom (mesh, val2, key, duration, cb);
		}

		/// <summary>
		/// Same reuse pattern, driving meshRotation with ease-out. It does not return the
		/// animation.
		/// </summary>
		public static void ani_custom(GLMesh mesh, float val, string key, float duration, Action cb)
		{
			var anim = mesh.pop_animationForKey (key) as POPBasicAnimation;
			if (anim == null) {
				anim = POPBasicAnimation.animationWithPropertyNamed ("meshRotation");
				anim.timingFunction = new POPTimingFunction (POPTimingType.EaseOut);
				anim.removedOnCompletion = false;
			} else {
				anim.fromValue = anim.currentValue;
			}

			anim.duration = duration;
			anim.toValue = new POPValue (val);
			if (cb != null)
				anim.Delegate = new AniDoneDelegate (cb);
			mesh.pop_addAnimation (anim, key);	
		}

		/// <summary>
		/// Builds an animation with no property name. Its per-step values go to cb_update through
		/// _state.customApplyCB. A reused animation does not have its fromValue reset here.
		/// </summary>
		public static void ani_custom(object owner, float val, string key, float duration, Action<float> cb_update, Action cb_complete)
		{
			var anim = owner.pop_animationForKey (key) as POPBasicAnimation;
			if (anim == null) {
				anim = new POPBasicAnimation ();
				anim.timingFunction = new POPTimingFunction (POPTimingType.EaseOut);
				anim.removedOnCompletion = false;
			}
			anim.duration = duration;

			anim._state.customApplyCB = cb_update;

			if (cb_complete != null)
				anim.Delegate = new AniDoneDelegate (cb_complete);

			owner.pop_addAnimation (anim, key);	
		}

		/// <summary>
		/// Deferred callback. t_action holds an absolute deadline on the FenneRo.clib.time clock.
		/// The list is static, so all Animators share one queue.
		/// </summary>
		public class AnimateAction
		{
			public long t_created;
			public long t_action;
			static List<AnimateAction> actions = new List<AnimateAction> ();
			public Action action;

			/// <summary>
			/// The t_action argument is a delay, converted here to an absolute deadline from now.
			/// </summary>
			public AnimateAction(Action action, long t_action)
			{
				var t_now = FenneRo.clib.time ();
				this.t_created = t_now;
				this.t_action = t_now + t_action;
				this.action = action;
			}

			/// <summary>
			/// Queues the action 3 clock units after now.
			/// </summary>
			public static void deleteLater(GLMesh mesh, Action action)
			{
				var aa = new AnimateAction (action, 3);
				actions.Add (aa);
			}

			/// <summary>
			/// Entries are due when t_action is not after now. Due entries are collected first and
			/// then run and removed, because removing from actions while enumerating it would
			/// throw. Actions queued by a running action are not in removes, so they wait for a
			/// later Sweep.
			/// </summary>
			public static void Sweep()
			{
				var t_now = FenneRo.clib.time ();
				var removes = new List<AnimateAction> ();
				foreach (var aa in actions) {
					if (aa.t_action > t_now)
						continue;
					removes.Add (aa);
				}
				foreach (var aa in removes) {
					aa.action ();
					actions.Remove (aa);
				}
			}
		}
	}

	/// <summary>
	/// POP delegate that logs each lifecycle event when SceneController.log_ani is set, and runs cb
	/// when the animation reaches its toValue.
	/// </summary>
	public class AniDelegate : POPAnimationDelegate
	{
		Action cb;

		public AniDelegate (Action cb)
		{
			this.cb = cb;
		}
		public override void pop_animationDidStart (POPAnimation anim)
		{
			if (SceneController.log_ani)
				Log.imsg ("ANI DELEGATE pop_animationDidStart");
		}

		public override void pop_animationDidReachToValue (POPAnimation anim)
		{
			if (SceneController.log_ani)
				Log.imsg ("ANI DELEGATE pop_animationDidReachToValue");
			if (cb != null)
				cb ();
		}

		public override void pop_animationDidStop (POPAnimation anim, bool finished)
		{
			if (SceneController.log_ani)
				Log.imsg ("ANI DELEGATE pop_animationDidStop");
		}

		public override void pop_animationDidApply (POPAnimation anim)
		{
			if (SceneController.log_ani)
				Log.imsg ("ANI DELEGATE pop_animationDidApply");
		}
	}

	/// <summary>
	/// Extension methods on any object that route to the shared POPAnimator. Exceptions are caught
	/// and logged, so callers never see them.
	/// </summary>
	public static class AnimationExtensions
	{
		public static void pop_addAnimation(this object obj, POPAnimation xx, string key)
		{
			if (SceneController.log_ani)
				Log.imsg ("Animation Added");
			try {
				POPAnimator.sharedAnimator.addAnimation (xx, obj, key);
			} catch (Exception ff) {
				OBLADOR.Log.imsg ("CAUGHT {0}", ff);
			}
		}

		public static void pop_removeAllAnimations(this object obj)
		{
			if (SceneController.log_ani)
				Log.imsg ("Animations Removed");
			try {
				POPAnimator.sharedAnimator.removeAllAnimations (obj);
			} catch (Exception ff) {
				OBLADOR.Log.imsg ("CAUGHT {0}", ff);
			}
		}

		public static void pop_removeAnimationForKey(this object obj, string key)
		{
			if (SceneController.log_ani)
				Log.imsg ("Animation Removed");
			try {
				POPAnimator.sharedAnimator.removeAnimation (obj, key);
			} catch (Exception ff) {
				OBLADOR.Log.imsg ("CAUGHT {0}", ff);
			}
		}

		/// <summary>
		/// Returns null when the animator throws.
		/// </summary>
		public static Array pop_animationKeys(this object obj)
		{
			if (SceneController.log_ani)
				Log.imsg ("Animation List");
			try {
				return POPAnimator.sharedAnimator.animationKeys (obj);
			} catch (Exception ff) {
				OBLADOR.Log.imsg ("CAUGHT {0}", ff);
			}
			return null;
		}
		/// <summary>
		/// Unlike the other wrappers, it logs nothing before the lookup. It returns null if the
		/// lookup throws, and callers cast with as, so an animation of another type also reads as
		/// null.
		/// </summary>
		public static object pop_animationForKey(this object obj, string key)
		{
			try {
				return POPAnimator.sharedAnimator.animation (obj, key);
			} catch (Exception ff) {
				OBLADOR.Log.imsg ("CAUGHT {0}", ff);
			}
			return null;
		}

		/// <summary>
		/// One-shot timer built from a linear 0 to 1 animation on the Timeout property. Any
		/// animation already under key is removed first, so calling again restarts the timer, and a
		/// negative duration only cancels. duration is in milliseconds, so 250 becomes 0.25.
		/// </summary>
		public static void setTimeout(this object obj, string key, Action cb, float duration)
		{
			pop_removeAnimationForKey (obj, key);
			if (duration < 0)
				return;
			POPBasicAnimation anim = pop_animationForKey (obj, "timer") as POPBasicAnimation;
			if (anim == null) {
				anim = POPBasicAnimation.animationWithPropertyNamed ("Timeout");
				anim.timingFunction = new POPTimingFunction (POPTimingType.Linear);
				anim.removedOnCompletion = true;
			}
			anim.fromValue = new POPValue (0f);
			anim.toValue = new POPValue (1f);
			anim.duration = duration / 1000f;
			if (cb != null)
				anim.Delegate = new MyAniDoneDelegate (cb);
			obj.pop_addAnimation (anim, key);	
		}
	}

	/// <summary>
	/// Holds one object, key and animation together.
	/// </summary>
	public class POPAnimatorItem
	{
		public object obj;
		public string key;
		public POPAnimation animation;

		public POPAnimatorItem(object obj, string k, POPAnimation a)
		{
			this.obj = obj;
			this.key = k;
			this.animation = a;
		}
	}
}
