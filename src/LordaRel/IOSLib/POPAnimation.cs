/*
 * Runs keyed animations as thin POPAnimation handles whose timing and value data live in a
 * separate state object held in _state, and each subclass constructor swaps in its own state type.
 * Per frame the animator calls startIfNeeded, then advanceTime, which dispatches to the state
 * subclass's virtual advance and then to delegateProgress, which tells the delegate once that the
 * target was reached or crossed. Property states keep from, to and current vectors of valueCount
 * floats, read and write the animated object through the property's read and write blocks, and
 * derive a distance vector for crossing detection. Basic states map elapsed time through a cached
 * timing curve to a progress value and interpolate.
 */
using System;
using OpenTK;
using CoreGraphics;
using UIKit;

namespace LordaRel.IOSLib
{
	/// <summary>
	/// Base delegate with empty virtual callbacks; a subclass overrides only the events it needs.
	/// </summary>
	public class POPAnimationDelegate
	{
		public POPAnimationDelegate()
		{
		}

		public virtual void pop_animationDidStart (POPAnimation anim)
		{
		}

		public virtual void pop_animationDidReachToValue (POPAnimation anim)
		{
		}

		public virtual void pop_animationDidStop (POPAnimation anim, bool finished)
		{
		}

		public virtual void pop_animationDidApply (POPAnimation anim)
		{

		}
	}

	/// <summary>
	/// Public handle. beginTime, Delegate and removedOnCompletion forward to _state, so anything
	/// stored through them is lost when a subclass constructor replaces _state. As a result,
	/// property animations start with a null Delegate even though this constructor assigns one.
	/// </summary>
	public class POPAnimation
	{
		public String name;
		public bool paused = false;
		public POPAnimationState _state;
		private object currentValue = null;
		private Array progressMarkers = null;

		public POPAnimation()
		{
			this._state = new POPAnimationState (this );
			this.Delegate = new POPAnimationDelegate();
		}

		public double beginTime { 
			get {
				var ret = this._state.beginTime;
				return ret;
			} 
			set {
				this._state.beginTime = value; 
			}
		}

		public POPAnimationDelegate Delegate
		{
			get {
				var ret = this._state.Delegate;
				return ret;
			}
			set {
				this._state.Delegate = value;
			}
		}

		public bool removedOnCompletion
		{
			get {
				var ret = this._state.removedOnCompletion;
				return ret;
			}
			set {
				this._state.removedOnCompletion = value;
			}
		}

		/// <summary>
		/// Returns true and changes nothing; per-frame work happens in the state's advanceTime.
		/// </summary>
		public bool _advance (Object obj, double currentTime, double elapsedTime)
		{
			// no op
			return true;
		}

		public virtual void _appendDescription (string s, bool debug)
		{
			//no op
		}
	}

	/// <summary>
	/// Runtime record of one animation. It starts paused with removedOnCompletion true, and a
	/// startTime of 0 means "not started yet".
	/// </summary>
	public class POPAnimationState
	{
		public POPAnimationState(POPAnimation self)
		{
			this.self = self;

			this.paused = true;
			this.removedOnCompletion = true;
		}

		public Boolean isCustom() {
			var ret= POPAnimationType.Custom == this.type;
			return ret;
		}

		public Boolean isCustom2() {
			var ret = this.customApplyCB != null;
			return ret;
		}

		public Boolean isStarted() {
			// startTime 0 is the not-started sentinel, and reset puts it back to 0.
			var ret = !(0 == this.startTime);
			return ret;
		}

		public Boolean paused {
			get {
				var ret = this._paused;
				return ret;
			}
			// Acts only on a real change. Unpausing calls reset(false), which zeroes startTime and
			// lastTime so the next startIfNeeded restarts the clock from the current frame.
			set {
				if (value != this._paused) {
					this._paused = value;

					if (! this._paused) {
						this.reset (false);
					}
				}
			}
		}

		/// <summary>
		/// Starts once the clock reaches beginTime while startTime is still 0. Setting paused to
		/// false here triggers reset(false), since states are built paused. That reset must run
		/// before startTime is assigned below, or it would wipe the new start time.
		/// </summary>
		public Boolean startIfNeeded(Object obj, double time) {
			Boolean started = false;

			if (this.startTime == 0d && time >= this.beginTime) {
				this.active = true;
				this.paused = false;

				if (this.beginTime == 0d) {
					// With no begin time, the start is moved back one 60 Hz frame so the first
					// advanceTime sees dt of about 0.0167, above its 0.001 floor. Example: time
					// 10.0 gives startTime 9.98333.
					time -= 1d/60d;
				}

				this.startTime = this.lastTime = time;
				started = true;
			}

			// States with a custom apply callback return here, before willRun and before
			// handleDidStart, so they get no didStart notification.
			if (this.isCustom2()) return started;

			var sr = this.active && !this.paused;

			if (sr) {
				// Runs on every frame while active and unpaused, not only on the start frame;
				// started tells willRun whether to allocate its vectors.
				this.willRun (started, obj);
			}

			// delegate kickoff
			if (started) {
				this.handleDidStart ();
			}

			return started;
		}
			

		/// <summary>
		/// For an active state, done runs one last reach-to-value check, and removing clears
		/// active. A state that never started still gets a start and then a stop(false), so
		/// delegates see a matched pair. Every path ends paused, without a reset.
		/// </summary>
		public void stop(Boolean removing, Boolean done) {
			
			if (this.active) {

				if (done) {
					this.delegateProgress ();
				}

				if (removing) {
					this.active = false;
				}

				this.handleDidStop (done);

			} else if (!this.isStarted ()) {
				this.handleDidStart ();
				this.handleDidStop (false);
			}

			this.paused = true;
		}

		// virtual func
		public virtual void handleDidStart() {
			// delegateDidStart is computed as Delegate != null.
			if (this.delegateDidStart) {
				this.Delegate.pop_animationDidStart(this.self);
			}

			if (this.tracing) {

			}
		}

		void handleDidStop (Boolean done) {
			if (this.delegateDidStop) {

			}

			if (this.tracing) {

			}
		}

		//virtual
		public virtual Boolean isDone() { // repeat is finished
			// Only custom-type states use customFinished; other types report not done here.
			if (this.isCustom()) return this.customFinished;
			else return false;
		}

		public bool active {
			get {
				var ret = this._active;
				return ret;
			} 
			set {
				this._active = value;
			}
		}

		/**
		 * 
		 * when probe time, return whether result changed
		 */
		public Boolean advanceTime(double time, Object obj) {
			Boolean ret = false;
			Boolean computeProgress_NOT_needed = false;
			// Advances under 1 ms return false without touching lastTime, so short gaps add up
			// until a later frame passes the floor.
			var dt = time - this.lastTime;
			if (dt < 0.001)
				return ret;

			switch (this.type) {
			case POPAnimationType.Spring:
				ret = advance (time, dt, obj);
				break;
			case POPAnimationType.Decay:
				ret = advance (time, dt, obj);
				break;
			// Basic states set progress inside advance, so computeProgress is skipped for them.
			case POPAnimationType.Basic:
				ret = advance (time, dt, obj);
				computeProgress_NOT_needed = true;
				break;
			// Custom states always report a change.
			case POPAnimationType.Custom:
				ret = true;
				break;
			default:
				break;
			}

			if (ret) {

				if (!computeProgress_NOT_needed) {
					this.computeProgress ();
				}

				this.delegateProgress ();

				// lastTime moves only on frames that reported a change.
				this.lastTime = time;
			}

			return ret;
		}

		//virtual
		public virtual void willRun(Boolean started, Object obj){

		}

		//virtual
		public virtual Boolean advance(double time, double dt, Object obj) {

			Boolean ret = false;
			return ret;
		}

		//virtual
		public virtual void computeProgress() {
		}

		//virtual
		public virtual void delegateProgress() {
			
		}

		//virtual
		public virtual void delegateApply()
		{
			if (this.delegateDidApply) {
			}
		}

		//virtual
		public virtual void reset(Boolean all) {

			// base reset
			this.startTime = 0d;
			this.lastTime = 0d;
		}

		public POPAnimation self;
		public POPAnimationType type;
		public String name;

		private int ID;
		public double beginTime;
		public double startTime;
		public double lastTime;

		public POPAnimationDelegate Delegate;

		/// <summary>
		/// Fraction from 0 to 1, compared against 1 by the reach and done checks.
		/// </summary>
		public float progress;
		private Boolean _active;
		private Boolean _paused;
		public Boolean removedOnCompletion;
		private Boolean delegateDidStart => Delegate != null;
		private Boolean delegateDidStop;
		private Boolean delegateDidProgress;
		private Boolean delegateDidApply;
		private Boolean delegateDidReachToValue;
		/// <summary>
		/// When set, the animator passes it the clamped progress instead of writing vectors, and
		/// startIfNeeded returns early.
		/// </summary>
		public Action<float> customApplyCB; // customApply = _POPCustomApplyValue
		public Boolean additive;
		public Boolean didReachToValue;
		public Boolean tracing = false;
		private Boolean userSpecifiedDynamics;
		private Boolean customFinished;

	}

	/// <summary>
	/// Property state: each vector holds valueCount floats, and valueCount 0 means no value was
	/// given.
	/// </summary>
	public class POPPropertyAnimationState : POPAnimationState
	{
		public POPPropertyAnimationState(POPAnimation self):base(self)
		{
			this.type = POPAnimationType.Basic;
		}

		public POPAnimatableProperty property;
		public POPValueType valueType;
		public int valueCount;
		public float[] fromVec;
		public float[] toVec;
		public float[] currentVec;
		public float[] previousVec;
		public float[] previous2Vec;
		public float[] velocityVec;
		public float[] distanceVec;
		public float roundingFactor;
		public int clampMode;
		public System.Array progressMarkers;
		public int progressMarkerCount;
		public int nextProgressMarkerIdx;
		public float dynamicsThreshold = 1f;

		public Boolean canProgress() {
			var ret = hasValue() || this.isCustom2();
			return ret;
		}

		public Boolean shouldRound() {
			var ret = !(0f == roundingFactor);
			return ret;
		}

		public Boolean hasValue() {
			var ret = !(0 == valueCount);
			return ret;
		}

		/// <summary>
		/// Done when the base says so, or when there is nothing to animate (no value and no custom
		/// apply).
		/// </summary>
		public override Boolean isDone() {

			if (base.isDone()) return true;

			if (!hasValue() && !isCustom() && !isCustom2())
				return true;

			return false;
		}

		/// <summary>
		/// Allocates a zeroed current vector if none exists, then returns what math_extensions.dup
		/// yields for it. Both rounding branches return that same value.
		/// </summary>
		public float[] currentValue() {
			
			if (currentVec == null) {
				currentVec = new float[valueCount];
			}

			var value = math_extensions.dup(currentVec);

			if (!shouldRound())
				return value;

			return value;

		}

		void resetProgressMarkerState() {
			this.nextProgressMarkerIdx = 0;
		}

		public virtual void updatedDynamicsThreshold() {
		}

		/// <summary>
		/// Returns false and does nothing when p equals the stored progress. Otherwise it builds a
		/// fresh vector, clamps it and runs the reach check. applyAnimationProgress uses it with p
		/// = 1 on completion.
		/// </summary>
		public Boolean advanceProgress(float p) {

			var hasProgressed = !(this.progress == p);

			if (hasProgressed) {
				this.progress = p;

				var valueCount = this.valueCount;
				var vec = new float[valueCount];

				// At exactly 1, toVec is copied so the final value matches the target with no
				// interpolation error.
				if (this.progress == 1) {
					// arithmetic will occur over imprecise bits, we want exact precision when we're done
					if (vec != null && this.toVec != null) {
						System.Array.Copy((System.Array)this.toVec, (System.Array)vec, valueCount);
					}
				} else {

					// advanced interpolate
					POPMath.interpolate_vector (valueCount, ref vec, ref this.fromVec, ref this.toVec, this.progress);
				}

				this.currentVec = vec;
				this.clampCurrentValue ();
				this.delegateProgress ();
			}

			return hasProgressed;
		}

		// override
		public override void delegateProgress() {
			// Once didReachToValue is set, this returns early, so the delegate hears about the
			// target only once until a reset or a new toValue clears the flag.
			if (!this.canProgress()) return;

			if (this.didReachToValue) return;

			Boolean reachedToValue = false;

			if (this.isCustom2()) {
				// Custom-apply states count as arrived from progress 0.999 onward.
				if (this.progress >= (1-1E-3)) {
					reachedToValue = true;
				}
			} else if (valueCount == 0) {
				reachedToValue = true;
			} else {

				// check currentvec is close enough to toVec
				var delta = math_extensions.vector4r(this.toVec);
				delta -= math_extensions.vector4r(this.currentVec);

				if (math_extensions.squaredNorm(delta) == 0f) {
					reachedToValue = true;
				} else if (this.distanceVec!=null) {
					// Arrived when every component of delta = to − current has the opposite sign
					// from distance = to − start, meaning the value has passed the target.
					// Example: from 0 to 10, distance is 10; current 10.5 gives delta −0.5, so
					// reached; current 9 gives delta 1, so not yet. A zero component counts as
					// non-negative.
					reachedToValue = true;

					var distanceComponents = this.distanceVec;
					for (var i = 0; i < this.valueCount; i++) {
						var distance = distanceComponents[i];
						reachedToValue &=  ((math_extensions.byindex(delta,i) < 0f) != (distance < 0f));
					}
				}

			}

			if (reachedToValue) {
				this.handleDidReachToValue ();
			}
		}

		void handleDidReachToValue() {

			this.didReachToValue = true;

			if (this.Delegate != null) {
				this.Delegate.pop_animationDidReachToValue (this.self);
			}
		}

		/// <summary>
		/// Replaces ptrVec with the first valueCount entries of a 4-slot buffer filled by the read
		/// block. With no read block, ptrVec is left untouched.
		/// </summary>
		public void readObjectValue(ref float[] ptrVec, Object obj) {
			var read = this.property.readBlock;
			if (read != null) 
			{
				var value = this.read_values(read, obj, this.valueCount);
				ptrVec = arr_extensions.Head (value, this.valueCount);

				if (this.tracing) {
				}
			}
		}
			
		public void writeObjectValue(ref float[] ptrVec, Object obj) {
			var write = this.property.writeBlock;

			if (write != null) 
			{
				write(obj, ptrVec);

				if (this.tracing) {

				}
			}
		}

		/// <summary>
		/// Fills any missing from or to vector from the object's live value, so an animation with
		/// only a toValue starts where the object currently stands.
		/// </summary>
		public override void willRun(Boolean started, Object obj) {

			if (this.fromVec==null) {
				this.readObjectValue (ref fromVec, obj);
			}

			if (this.toVec == null) {
				if (this.type == POPAnimationType.Decay) {
					// Reading decay.toValue runs _ensureComputedProperties, which fills toVec when
					// it is null, so decay targets are not read from the object.
					var decay = this.self as POPDecayAnimation;
					var computed = decay.toValue;

				} else {
					this.readObjectValue (ref this.toVec, obj );
				}
			}

			if (started) {

				// On the start frame, currentVec begins as a copy of fromVec, and velocity
				// defaults to zeros.
				if (this.currentVec == null) {
					this.currentVec = new float[valueCount];
					if (currentVec!=null && this.fromVec!=null) {
						System.Array.Copy((System.Array)this.fromVec, (System.Array)this.currentVec, valueCount);
					}
				}

				if (this.velocityVec == null)
					this.velocityVec = new float[valueCount];
			}

			// Computed once, from the current (or from) vector to the target. Example: start {0,0}
			// and target {3,-4} give {3,-4}. It stays null when start equals target, and
			// delegateProgress then relies on exact equality alone.
			if (this.distanceVec == null) {
				var startVec = this.currentVec != null ? this.currentVec : this.fromVec;
				if (startVec != null && this.toVec != null) {

					var delta = math_extensions.vector4r(this.toVec);
					delta -= math_extensions.vector4r (startVec);

					if (math_extensions.squaredNorm(delta) != 0f) {
						this.distanceVec = math_extensions.floatArray (delta, valueCount); // store only necessary
					}
				}
			}
		}

		/// <summary>
		/// all = true, as used by addAnimation, also drops current and history vectors. false keeps
		/// currentVec, so an unpaused animation continues from where it stands. Clearing
		/// distanceVec makes willRun measure again from that point.
		/// </summary>
		public override void reset(Boolean all) {
			base.reset(all);

			if (all) {
				this.currentVec = null;
				this.previousVec = null;
				this.previous2Vec = null;
			}

			this.progress = 0f;

			this.resetProgressMarkerState ();
			this.didReachToValue = false;
			this.distanceVec = null;
		}


		/// <summary>
		/// Clamp mode 0 means no clamping. Otherwise currentVec, fromVec and toVec must all hold
		/// valueCount entries.
		/// </summary>
		public void clampCurrentValue(int clamp) {
			if (clamp==0)
				return;
			
			var c = this.currentVec;
			var f = this.fromVec;
			var t = this.toVec;

			for (var i = 0; i < this.valueCount; i++) {
				pop_static.clampValue (ref c[i], f[i], t[i], clamp);
			}
		}

		public void clampCurrentValue()
		{
			this.clampCurrentValue (this.clampMode);
		}

		/// <summary>
		/// Always returns 4 slots, and skips the read block entirely when count is 0.
		/// </summary>
		private float[] read_values(pop_animatable_read_block read, object obj, int count)
		{
			var value = new float[4];
			if (count == 0)
				return value;

			read (obj, value);
			return value;
		}
		
	}


	public class POPPropertyAnimation : POPAnimation
	{
		float  roundingFactor = 0f; // helper for animator
		int clampMode;
		bool additive;

		/// <summary>
		/// Replaces the base state, so values set on the old state in the base constructor are
		/// gone.
		/// </summary>
		public POPPropertyAnimation()
		{
			// override base instance state with property instance state
			var _state = new POPPropertyAnimationState(this);
			this._state = _state;
		}

		public POPAnimatableProperty property {
			get {
				var prop = ((this._state as POPPropertyAnimationState)).property;
				return prop;
			}
			set {
				((this._state as POPPropertyAnimationState)).property = value;
			}
		}
			
		public Object fromValue {
			get {
				var s = this._state as POPPropertyAnimationState;
				var ret = POPAnimationRuntime.POPBox (ref s.fromVec, ref s.valueType, false);
				return ret;
			}
			set {
				var state = this._state as POPPropertyAnimationState;
				// Unboxing updates valueType and valueCount by reference, and the comparison below
				// is by array reference.
				var unboxed = POPAnimationRuntime.POPUnbox(value, ref state.valueType, ref state.valueCount, true);

				// unbox "value" into valueVec,valueType,count
				// valueCount = 0 if value==nil
				if (unboxed != state.fromVec) {
					state.fromVec = unboxed;

					if (state.tracing) {
					}
				}
			}
		}
					
		public object toValue {
			get {
				var s = this._state as POPPropertyAnimationState;
				var ret = POPAnimationRuntime.POPBox (ref s.toVec, ref s.valueType, false);
				return ret;
			}
			// A new target clears didReachToValue and distanceVec, so the reach check can fire
			// again and distance is measured from the current position.
			set {
				var s = this._state as POPPropertyAnimationState;
				var valueVec = POPAnimationRuntime.POPUnbox (value, ref s.valueType, ref s.valueCount, true);

				// fast short circuit

				if (valueVec != s.toVec) {
					s.toVec = valueVec;
					s.didReachToValue = false;
					s.distanceVec = null;

					if (s.tracing) {
					}

					// automatically unpause active animations
					if (s.active && s.paused) {
						// Resuming goes through the paused setter, so reset(false) restarts the
						// clock.
						s.paused = false;
					}
				}
			}
		}

		public object currentValue {
			get {
				var s = this._state as POPPropertyAnimationState;
				var vvvvec = s.currentValue ();

				var ret = POPAnimationRuntime.POPBox (ref vvvvec, ref s.valueType, false); // box (type, count)
				return ret;
			}
		}

	}

	public class POPBasicAnimation : POPPropertyAnimation
	{
		public POPBasicAnimation()
		{
			// override POP state as Basic animation state
			POPBasicAnimationState state = new POPBasicAnimationState(this);
			this._state = state;

			// Assigned through the property so the control points are cached.
			this.timingFunction = new POPTimingFunction(POPTimingType.Default);
		}

		public double duration
		{
			get {
				var ret = (this._state as POPBasicAnimationState).duration;
				return ret;
			}
			set {
				((this._state as POPBasicAnimationState).duration) = value;
			}
		}

		public POPTimingFunction timingFunction 
		{
			get {
				var ret = ((this._state as POPBasicAnimationState)).timingFunction;
				return ret;
			} 
			// advance reads the cached control points, not the function, so they must be refreshed
			// on every assignment.
			set {
				((this._state as POPBasicAnimationState)).timingFunction = value;
				((this._state as POPBasicAnimationState)).updatedTimingFunction ();
			}
		}

		public static POPBasicAnimation animationWithPropertyNamed(String aName)
		{
			var anim = new POPBasicAnimation();
			var r = POPAnimatableProperty.PropertyWithName (aName);
			anim.property = r;
			return anim;
		}

		public static POPBasicAnimation linearAnimation()
		{
			var anim = new POPBasicAnimation();
			anim.timingFunction = new POPTimingFunction (POPTimingType.Linear);
			return anim;
		}

		public static POPBasicAnimation easeInAnimation()
		{
			var anim = new POPBasicAnimation();
			anim.timingFunction = new POPTimingFunction (POPTimingType.EaseIn);
			return anim;
		}

		public static POPBasicAnimation easeOutAnimation()
		{
			var anim = new POPBasicAnimation();
			anim.timingFunction = new POPTimingFunction (POPTimingType.EaseOut);
			return anim;
		}

		public static POPBasicAnimation easeInEaseOutAnimation()
		{
			var anim = new POPBasicAnimation();
			anim.timingFunction = new POPTimingFunction (POPTimingType.EaseInEaseOut);
			return anim;
		}

		public static POPBasicAnimation
		defaultAnimation()
		{
			var anim = new POPBasicAnimation();
			anim.timingFunction = new POPTimingFunction (POPTimingType.Default);
			return anim;
		}
	}

	class POPBasicAnimationState : POPPropertyAnimationState
	{
		public POPTimingFunction timingFunction;
		public double duration;
		public double[] timingControlPoints = new double[4];
		public POPBasicAnimationState(POPBasicAnimation anim):base(anim)
		{
			// Duration defaults to AV.kPOPAnimationDurationDefault.
			this.duration = AV.kPOPAnimationDurationDefault;
			this.type = POPAnimationType.Basic;
		}

		public override Boolean isDone()
		{
			if (base.isDone ()) return true;

			// Also done once progress is within 0.01 of 1, as judged by POPMath._EQLF_.
			return POPMath._EQLF_(this.progress, 1, 0.01);
		}

		/// <summary>
		/// Flattens curve control points 1 and 2 as x1, y1, x2, y2 for timing_function_solve.
		/// </summary>
		public void updatedTimingFunction() {
			// 1 & 2 of the control points
			var aex = this.timingFunction.GetControlPoint (1);
			timingControlPoints [0] = aex.X;
			timingControlPoints [1] = aex.Y;

			var aeww = this.timingFunction.GetControlPoint (2);
			timingControlPoints [2] = aeww.X;
			timingControlPoints [3] = aeww.Y;
		}

		public override Boolean advance(double time, double dt, Object obj)
		{
			if (this.timingFunction!=null) {
			}

			// t is elapsed time over duration, capped at 1. Example: duration 0.4 with 0.1 s
			// elapsed gives 0.25; with 0.6 s elapsed it gives 1.
			var t = Math.Min (time - this.startTime, (double)this.duration) / (double)this.duration;
			var v = POPMath.timing_function_solve (this.timingControlPoints, t, POPMath.SOLVE_EPS (duration));

			// equal or not
			if (v != this.progress) {
				pop_static.interpolate (this.valueType, this.valueCount, ref this.fromVec, ref this.toVec, ref this.currentVec, v);

				this.progress = (float)v;

				return true;
			} else {
				this.clampCurrentValue ();
				return false;
			}

		}
	}

	public class POPSpringAnimation : POPPropertyAnimation
	{
		public POPSpringAnimation()
		{
			POPSpringAnimationState s = new POPSpringAnimationState(this);
			this._state = s;
		}

		public static POPSpringAnimation animationWithPropertyNamed(String aName)
		{
			var anim = new POPSpringAnimation();
			var r = POPAnimatableProperty.PropertyWithName(aName);
			anim.property = r;
			return anim;
		}
	}

	internal class POPSpringAnimationState : POPPropertyAnimationState
	{
		public float springSpeed;
		public float springBounciness;
		public float dynamicsTension;
		public float dynamicsFriction;
		public float dynamicsMass;

		public POPSpringAnimationState(POPAnimation self):base(self)
		{
			// Defaults: speed 12, bounciness 0.4.
			this.type = POPAnimationType.Spring;
			this.springSpeed = 12f;
			this.springBounciness = 0.4f;
		}

		Boolean hasConverged()
		{
			var valueCount = this.valueCount;

			if (this.previousVec.Equals(Vector2.Zero) || previous2Vec.Equals(Vector2.Zero)) {
				return false;
			}

			// equal enough if the distance between the current & previous vectors is less than a fifth of our threshold
			var threshold = this.dynamicsThreshold / 5f;
			var toVec = this.toVec;
			var pv1 = this.previousVec;
			var pv2 = this.previous2Vec;

			for (var i = 0; i < valueCount; i++) {
				if (Math.Abs (toVec[i] - pv1[i]) >= threshold || Math.Abs (pv2[i] - pv1[i]) >= threshold) {
					return false;
				}
			}
				
			return true;
		}

		/// <summary>
		/// Returns true on every path, so after its first advancing frame the animator treats a
		/// spring state as finished.
		/// </summary>
		public override Boolean isDone()
		{
			if (base.isDone ()) return true;

			return true;
		}

		Boolean advance(double time, double dt, Object obj)
		{
			// Returns false without a current vector; otherwise it clamps and reports a change.
			if (this.currentVec == null) return false;

			var t = (double)(time - this.startTime);

			this.clampCurrentValue ();
			return true;
		}
	}

	/// <summary>
	/// Decay target and duration are computed lazily from velocity, and setting velocity or
	/// fromValue invalidates them.
	/// </summary>
	internal class POPDecayAnimation : POPPropertyAnimation
	{
		public POPDecayAnimation()
		{
			var s = new POPDecayAnimationState(this);
			this._state = s;
		}

		public static POPDecayAnimation animationWithPropertyNamed(String aName)
		{
			var anim = new POPDecayAnimation();
			var r = POPAnimatableProperty.PropertyWithName(aName);
			anim.property = r;
			return anim;
		}

		public double deceleration
		{
			get {
				double ret = ((this._state as POPDecayAnimationState)).deceleration;
				return ret;
			}
			set {
				((this._state as POPDecayAnimationState)).deceleration = value;
			}
		}

		public object velocity {
			get {
				var ret = POPAnimationRuntime.POPBox ( ref (this._state as POPPropertyAnimationState).velocityVec, ref (this._state as POPPropertyAnimationState).valueType, false);
				return ret;
			}
			set {
				var state = (this._state as POPPropertyAnimationState);
				var valueVec = POPAnimationRuntime.POPUnbox (value, ref state.valueType, ref state.valueCount, true);
				if (valueVec != state.velocityVec) {
					state.velocityVec = valueVec;
					this._invalidateComputedProperties (); // new velocity invalidates previously computed properties
				}
			}
		}

		public object toValue {
			get {
				this._ensureComputedProperties ();
				var ret = POPAnimationRuntime.POPBox (ref (this._state as POPDecayAnimationState).toVec, ref (this._state as POPPropertyAnimationState).valueType, false);
				return ret;

			}
			set {
				// Decay targets are derived, so an assigned value is only logged.
				OBLADOR.Log.imsg ("ignoring to value on decay animation");
			}
		}

		public Object fromValue
		{
			set {
				base.fromValue = value;
				this._invalidateComputedProperties ();
			}
		}

		public double duration
		{
			get 
			{
				this._ensureComputedProperties ();

				var ret = (this._state as POPDecayAnimationState).duration;
				return ret;
			}
		}

		/// <summary>
		/// Computes duration and then the target, only while toVec is null;
		/// _invalidateComputedProperties nulls it to force a recompute.
		/// </summary>
		void _ensureComputedProperties() {
			var state = (this._state as POPDecayAnimationState);

			if (state.toVec == null) {
				state.computeDuration ();
				state.computeToValue ();
			}

		}

		void _invalidateComputedProperties() {
			var state = (this._state as POPDecayAnimationState);
			state.toVec = null;
			state.duration = 0d;
		}
	}


}
