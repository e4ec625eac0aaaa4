/*
 * Values keep moving with their velocity, which shrinks geometrically by deceleration each
 * millisecond. advance steps currentVec and velocityVec in place, and isDone stops once every
 * velocity component is below five times dynamicsThreshold. computeToValue projects the resting
 * value over the time computeDuration derives.
 */
using System;
using CoreGraphics;

namespace LordaRel.IOSLib {
	class POPDecayAnimationState:POPPropertyAnimationState {
		public double deceleration;
		public double duration;

		public POPDecayAnimationState(POPAnimation self):base(self)
		{
			type = POPAnimationType.Decay;
			this.deceleration = 0.998;
		}

		public override bool isDone()
		{

			if (base.isDone()) {
				return true;
			} else {
				// Example: a dynamicsThreshold of 0.01 gives a cutoff of 0.05, so velocities
				// (0.04, -0.03) finish and (0.06, 0) do not.
				float threshold = (float)(dynamicsThreshold * pop_static.kPOPAnimationDecayMinimalVelocityFactor);
				float[] vec = velocityVec;
				for (int i = 0; i < valueCount; i++) {
					if (Math.Abs (vec [i]) >= threshold) {
						return false;
					}
				}
				return true;
			}
		}



		public void computeDuration() {
			
			OpenTK.Vector4 v = math_extensions.vector4r (velocityVec) / 1000f;
			double threshold = dynamicsThreshold * pop_static.kPOPAnimationDecayMinimalVelocityFactor/ 1000;
			double dx = threshold/v.X;
			double dy = threshold/v.Y;
			double dz = threshold/v.Z;
			double dw = threshold/ v.W;
			double coefficient = Math.Log (deceleration) * 1000;
			// Solves v·deceleration^(1000t) = threshold for t in seconds for each component and
			// keeps the largest. A zero component gives an infinite ratio whose term is negative
			// infinity and never wins.
			duration = Math.Max (Math.Max (Math.Max (Math.Log (Math.Abs (dx)) / coefficient, Math.Log (Math.Abs (dy)) / coefficient), Math.Log (Math.Abs (dz)) / coefficient), Math.Log (Math.Abs (dw)) / coefficient);

			if (double.IsNaN (duration) || duration < 0 || double.IsInfinity(duration) ) {
				duration = 0;
			}
		}



		public void computeToValue()
		{
			float[] vec = currentVec != null ? currentVec : fromVec;
			if (vec == null)
				return;
			if (duration == 0) {
				computeDuration ();
			}

			// The copies keep the projection from moving the live current value and velocity.
			float[] x = math_extensions.dup (vec);
			float[] v = math_extensions.dup (velocityVec);
			pop_static.decay_position (ref x, ref v, valueCount, duration, deceleration);
			toVec = x;
		}

		public override bool advance(double time, double dt, System.Object obj)
		{
			if (currentVec == null) {
				return false;
			} else {
				float[] x, v;
				x = currentVec;
				v = velocityVec;
				pop_static.decay_position (ref x, ref  v, valueCount, dt, deceleration);
				// 2 is kPOPAnimationClampEnd, so the end clamp applies on top of clampMode.
				clampCurrentValue (2 | clampMode);

				return true;
			}
		}
	}





}
