/*
 * A single shared animator keeps, for each animated object, a dictionary of keyed animations, plus
 * a flat list of object/key/animation items for ticking. Each XPOP heartbeat calls Render, which
 * walks a snapshot of the list, starts animations whose begin time has come, advances them, writes
 * results through property write blocks or custom callbacks, and stops finished ones. Adding puts
 * an entry in both structures and removal deletes from both, so they must stay in step. The
 * heartbeat is paused whenever the list is empty.
 */
using System;
using System.Collections.Generic;

namespace LordaRel.IOSLib
{
	public class POPAnimator
	{
		private static POPAnimator instance = null;
		private List<POPAnimatorItem> _list;
		/// <summary>
		/// Maps each object to a Dictionary&lt;String, POPAnimation&gt; keyed by animation key.
		/// </summary>
		private Dictionary<Object, Object> _dict;

		public POPAnimator ()
		{
			XPOP.HookupHeartbeat (()=>{
				this.Render ();
			});

			_dict = new Dictionary <Object, Object>(); // for fast look up
			_list = new List<POPAnimatorItem>(); // for looping needed
		}

		public static POPAnimator sharedAnimator {
			get 
			{
				// Checking and creating inside the lock means concurrent first calls build only
				// one animator.
				lock(dummy_lock)
				{
					if (instance==null) {
						instance = new POPAnimator();
					}
				}
				return instance;
			}
		}

		/// <summary>
		/// Called after each add and at the end of each frame, so the heartbeat stops once the last
		/// item leaves the list.
		/// </summary>
		void updateAnimating(POPAnimator self) {
			var shouldAnimate = _list.Count > 0;

			XPOP.pause (!shouldAnimate);
		}
	
		/// <summary>
		/// Writes nothing for inactive or paused states.
		/// </summary>
		static void updateAnimatable(Object obj, POPPropertyAnimationState anim) {

			if (!anim.active || anim.paused)
			    return;

			if (anim.customApplyCB != null) { // optimal
				
				var progress = anim.progress;
				// The callback always sees a value in [0, 1]; for example, 1.2 is passed as 1.
				progress = Math.Max (0f, Math.Min (1f, progress));

				// external assign
				anim.customApplyCB(progress); 

				return;
			}

			if (!anim.hasValue ())
				return;
			
			var write = anim.property.writeBlock;

			if (write != null) 
			{
				if (!anim.additive) {
					var value = anim.currentValue ();
					// Shifts the history (previous2 ← previous ← new value) before writing; spring
					// convergence reads these two vectors.
					anim.previous2Vec = anim.previousVec;
					anim.previousVec = value;


					// actual writing by user provided code
					write (obj, value);


					if (anim.tracing) {

					}

				} else {
					var read = anim.property.readBlock;

					if (read == null)
						return;
				}
			} 
		}

		/// <summary>
		/// Writes to the object only when advanceTime reported a change.
		/// </summary>
		static void applyAnimationTime(Object obj, POPAnimationState state, double time) {
			if (! state.advanceTime(time, obj))
				return;


			if (state is POPPropertyAnimationState) {
				updateAnimatable (obj, state as POPPropertyAnimationState);
			}

		}

		/// <summary>
		/// Used to force progress 1 on completion; non-property states are left as they are.
		/// </summary>
		static void applyAnimationProgress(Object obj, POPAnimationState state, float progress)
		{
			if (state is POPPropertyAnimationState) {
				if (!(state as POPPropertyAnimationState).advanceProgress (progress))
					return;
			}

			if (state is POPPropertyAnimationState) {
				updateAnimatable (obj, state as POPPropertyAnimationState);
			}
		}

		static POPAnimation deleteDictEntry (POPAnimator self, Object obj, String key) {
			return deleteDictEntry (self, obj, key, true); // mimic the call stack
		}

		/// <summary>
		/// Returns the removed animation, or null if the object, its inner dictionary, the key or
		/// the value is missing. cleanup drops the inner dictionary once it is empty.
		/// </summary>
		static POPAnimation deleteDictEntry (POPAnimator self, Object obj, String key, bool cleanup)
		{
			if (!self._dict.ContainsKey (obj))
				return null;

			var objDict = self._dict [obj] as Dictionary<String, POPAnimation>;

			if (objDict == null)
				return null;

			if (!objDict.ContainsKey (key))
				return null;

			var anim = objDict [key];

			if (anim == null)
				return null;

			// remove dict.
			objDict.Remove (key);

			if (cleanup && objDict.Count == 0)
				self._dict.Remove (obj); // remove obj if empty

			return anim;
		}

		/// <summary>
		/// Stops the state before removing the item from the list; the list is left alone when
		/// shouldRemove is false.
		/// </summary>
		void stopAndCleanup(POPAnimator self, POPAnimatorItem item, bool shouldRemove, bool finished) {

			if (shouldRemove)
				deleteDictEntry (self, item.obj, item.key);

			var anistate = POPAnimationGetState (item.animation);
			anistate.stop (shouldRemove, finished);

			if (shouldRemove) 
			{
				var contains = _list.Contains (item);
				if (contains)
					_list.Remove (item);
			}

		}


		public void addAnimation(POPAnimation anim, Object obj, String key) {
			
			if (anim == null || obj == null)
				return;

			if (SceneController.log_ani) {
				OBLADOR.Log.imsg ("CUR ADD #={0}", obj.GetHashCode ());
			}

			// assign a unique key when none is given
			if (key == null)
				key = Guid.NewGuid ().ToString ();


			Dictionary<String, POPAnimation> objDict = null;
			if (_dict.ContainsKey(obj))
				objDict = _dict[obj] as Dictionary<String, POPAnimation>;

			if (objDict == null) {
				objDict = new Dictionary<String, POPAnimation>();
				_dict [obj] = objDict;
			} else {
				POPAnimation oldAnim;
				objDict.TryGetValue (key, out oldAnim);
				if (oldAnim != null) {
					// Adding the same instance under the same key is a no-op. A different one
					// replaces the old with cleanup off, so objDict stays registered while the new
					// animation is stored in it.
					if (oldAnim == anim) {
						return; // nothing to do
					}
					removeAnimation (obj, key, false);
				}
			}

			// retain the animation object
			objDict [key] = anim;

			// add his animation to a master list used for ticking and application
			_list.Add (new POPAnimatorItem (obj, key, anim));

			// reset animation state
			POPAnimationGetState (anim).reset (true);

			updateAnimating (this);
		}

		public void removeAllAnimations(Object obj) {

			if (!_dict.ContainsKey(obj))
				return;


			var objDict = _dict[obj] as Dictionary<String, POPAnimation>;
			// Values is a live view of the inner dictionary, so its count is unaffected by
			// removing the outer entry.
			var allKeys = objDict.Values;
			_dict.Remove(obj); // matches behavior which removes obj

			if (allKeys.Count == 0)
				return;

			foreach (var item in _list.ToArray()) {
				if (item.obj == obj) {
					var state = POPAnimationGetState (item.animation);
					// done is true only when the state is neither active nor paused.
					state.stop(true, !(state.active || state.paused) );
					_list.Remove (item);
				}
			}
		}

		/// <summary>
		/// Moves every animation from one object to another, first stopping any already on the
		/// target. Each property animation reads the old object's value and writes it to the new
		/// one, so the new object starts where the old one stood.
		/// </summary>
		public bool swapObj(Object from_obj, Object to_obj)
		{
			if (!_dict.ContainsKey(from_obj))
				return false;

			var objDict = _dict[from_obj] as Dictionary<String, POPAnimation>;
			if (_dict.ContainsKey(to_obj) && !to_obj.Equals(from_obj))
				removeAllAnimations(to_obj);
			_dict.Remove(from_obj);
			_dict.Add(to_obj, objDict);

			foreach (POPAnimatorItem item in _list) {
				if (item.obj != from_obj)
					continue;

				float[] value = null;

				var anim = item.animation;
				var propAnim = POPAnimationGetState(anim) as POPPropertyAnimationState;

				if (propAnim != null) {
					value = new float[4];
					propAnim.readObjectValue (ref value, from_obj);
				}

				item.obj = to_obj;
				if (value != null)
					propAnim.writeObjectValue (ref value, to_obj);
			}

			return true;
		}

		/// <summary>
		/// The break is needed because removing from _list inside this foreach would make the next
		/// iteration throw.
		/// </summary>
		public void removeAnimation(Object obj, String key, bool cleanupDict) {
			var anim = deleteDictEntry(this, obj, key, cleanupDict);

			if (anim == null)
				return;
			
			foreach (var item in _list) {
				if (anim == item.animation) {
					var state = POPAnimationGetState (item.animation);
					state.stop(true, !(state.active || state.paused) );
					_list.Remove (item);
					break;
				}
			}
		}

		public void removeAnimation(Object obj, String key) {
			removeAnimation (obj, key, true);
		}

		/// <summary>
		/// Returns null for an unknown object, otherwise a copy of its keys.
		/// </summary>
		public Array animationKeys(Object obj) {

			if (!_dict.ContainsKey(obj))
				return null;

			var objDict = _dict[obj] as Dictionary<String, POPAnimation>;

			List<Object> keys = new List<object>();
			foreach(string k in objDict.Keys)
				keys.Add(k);
			
			return keys.ToArray();
		}

		public POPAnimation animation(Object obj, String key) {
			if (!_dict.ContainsKey(obj))
				return null;

			var objDict = _dict[obj] as Dictionary<String, POPAnimation>;
			var allAnimation = objDict.Values;
			if (!objDict.ContainsKey(key))
				return null;
			
			return objDict [key];
		}

		public POPAnimationState POPAnimationGetState(POPAnimation a)	{
			var state = a._state;
			return state;
		}

		void Render() {
			// The clock is read once, so every item in a frame shares the same time.
			var time = XPOP.time ();
			this.renderTime (time);
		}

		void renderTime(double time)
		{

			XPOP.AniTransactionBegin ();

			if (_list.Count > 0) {

				// Iterates a snapshot because stopAndCleanup removes items from _list.
				foreach (POPAnimatorItem item in _list.ToArray()) {
					var obj = item.obj;
					var anim = item.animation;

					var state = POPAnimationGetState (anim);

					// deallocated?
					if (obj == null) {
						stopAndCleanup (this, item, true, false);
						continue;
					}

					state.startIfNeeded (obj, time);

					if (state.active && !state.paused) {
						applyAnimationTime (obj, state, time);
						// A finished state is forced to progress 1, and is removed only when
						// removedOnCompletion is set.
						if (state.isDone ()) {
							applyAnimationProgress (obj, state, 1);
							stopAndCleanup (this, item, state.removedOnCompletion, true);
						}
					}

				}
			}

			this.updateAnimating(this);

			XPOP.AniTransactionEnd ();

		}

		/// <summary>
		/// Static object locked by sharedAnimator.
		/// </summary>
		static String dummy_lock = "";
	}

	/// <summary>
	/// Runs the callback on reach-to-value, which fires once per run until a reset or a new
	/// toValue.
	/// </summary>
	public class MyAniDoneDelegate : POPAnimationDelegate
	{
		Action cb;

		public MyAniDoneDelegate(Action cb)
		{
			this.cb = cb;
		}

		public override void pop_animationDidReachToValue (POPAnimation anim)
		{
			if (SceneController.log_ani) {
				OBLADOR.Log.imsg ("ANI DELEGATE pop_animationDidReachToValue");
			}

			if (this.cb != null) {
				this.cb ();
			}
		}

	}
}
