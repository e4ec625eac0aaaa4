/*
 * Holds the numeric core used by property animations: clamping a value to its from/to range,
 * interpolating float vectors, and stepping a decaying motion. POPAnimationRuntime converts
 * between boxed POPValue objects and flat float vectors. POPUnbox picks a supported type,
 * vectorizes the value and sets or checks the element count, and POPBox rebuilds a POPValue from a
 * vector and its type.
 */
using System;

using OpenTK;

using CoreGraphics;
using Foundation;


namespace LordaRel.IOSLib
{
	public static class pop_static
	{
		public const int kPOPAnimationClampNone = 0;
		public const int kPOPAnimationClampStart = 1 << 0;
		public const int kPOPAnimationClampEnd = 1 << 1;
		public const int kPOPAnimationClampBoth = kPOPAnimationClampStart | kPOPAnimationClampEnd;
		public const double kPOPAnimationDecayMinimalVelocityFactor = 5.0;
		public const double kPOPAnimationDecayDecelerationDefault = 0.998;

		/// <summary>
		/// With kPOPAnimationClampStart, a value that lies before fromValue is pulled back to it.
		/// With kPOPAnimationClampEnd, a value past toValue is pulled to it. Both tests follow the
		/// direction from → to: for 0 → 10 with ClampEnd, 12 becomes 10; for 10 → 0, -2 becomes 0.
		/// </summary>
		public static void clampValue(ref float value, float fromValue, float toValue, int clamp)
		{
			bool increasing = (toValue > fromValue);
			if ((clamp & kPOPAnimationClampStart) != 0) {
				if ((increasing && value < fromValue) || (!increasing && value > fromValue)) {
					value = fromValue;
				}
			}
			if ((clamp & kPOPAnimationClampEnd) != 0) {
				if ((increasing && value > toValue) || (!increasing && value < toValue)) {
					value = toValue;
				}
			}			
		}

			public static void interpolate(POPValueType valueType, int count, ref float[] fromVec, ref float[] toVec, ref float[] outVec, double p)
		{
			switch (valueType) {
			case POPValueType.Integer:
			case POPValueType.Float:
			case POPValueType.Point:
			case POPValueType.Size:
			case POPValueType.Rect:
				// Only the numeric types are interpolated; Transform, Range, Color and Unknown
				// leave outVec unchanged.
				POPMath.interpolate_vector(count, ref outVec, ref fromVec, ref toVec, (float)p);
				break;
			default:
				break;
			}		
		
		}

		public static void decay_position(ref float[] x, ref float[] v, int count, double dt, double deceleration)
		{
			// Works per millisecond. d is the velocity decay over dt ms, and i is the sum
			// deceleration + deceleration² + … + deceleration^dt, the distance covered per unit of
			// per-ms speed. With 0.998 and dt 0.016 s (16 ms), d ≈ 0.9685 and i ≈ 15.73, so a
			// velocity of 1000 per second moves x by about 15.73 and drops to about 968.5.
			dt *= 1000;
			float[] ds = new float[count];
			float d = (float) Math.Pow(deceleration, dt);
			float i = (float)(deceleration * (1 - d) /  (1 - deceleration));
			for (int n = 0; n < count; n++) {
				ds[n] = v[n] / 1000;
				v[n] = ds[n] * d * 1000;
				x[n] = x[n] + ds[n] * i;
			}
		}
	}

	public class POPAnimationRuntime
	{
		public static POPValueType[] kPOPAnimatableAllTypes = {
			POPValueType.Integer, 
			POPValueType.Float, 
			POPValueType.Point, 
			POPValueType.Size, 
			POPValueType.Rect, 
			POPValueType.Transform, 
			POPValueType.Transform, 
			POPValueType.Range, 
			POPValueType.Color
		};

		public static POPValueType[] kPOPAnimatableSupportTypes = { POPValueType.Integer, POPValueType.Float, POPValueType.Point, POPValueType.Size, POPValueType.Rect, POPValueType.Color };

		public POPAnimationRuntime ()
		{
		}

		public static  bool FBCompareTypeEncoding(string objctype, POPValueType type)
		{
			switch (type) {
			case POPValueType.Float:
				// Compares Objective-C type encoding strings; Integer and the other types have no
				// case and never match.
				return objctype == "f";
			case POPValueType.Point:
				return objctype == "{CGPoint=ff}";
			case POPValueType.Size:
				return objctype == "{CGSize=ff}";
			case POPValueType.Rect:
				return objctype == "{CGRect={CGPoint=ff}{CGSize=ff}}";
			default:
				return false;
			}
		}

		public static POPValueType POPSelectValueType(string objctype, ref POPValueType[] types, int length)
		{
			if (objctype != null) {
				for (int i = 0; i < length; i++) {
					if (FBCompareTypeEncoding(objctype, types [i])) {
						return types [i];
					}
				}
			}
			return POPValueType.Unknown;
		}

		/// <summary>
		/// Ignores types and length: the type comes straight from the POPValue, and any other
		/// object is Unknown.
		/// </summary>
		public static POPValueType POPSelectValueType(Object obj, ref POPValueType[] types, int length)
		{
			POPValue v = obj as POPValue;
			if (v != null) {
				return v.type;
			} else {
				return POPValueType.Unknown;
			}

		}

		public static Object POPBox(ref float[] vec, ref POPValueType type, bool force)
		{
			// Integer is boxed as a float value; types without a case yield null.
			if (vec == null) {
				return null;
			} else {
				switch (type) {
				case POPValueType.Integer:
				case POPValueType.Float:
					return new POPValue((float)vec [0]);
				case POPValueType.Point:
					return new POPValue(POPConvert.values_to_point(vec));
				case POPValueType.Size:
					return new POPValue(POPConvert.values_to_size(vec));
				case POPValueType.Rect:
					return new POPValue(POPConvert.values_to_rect(vec));
				default:
					return null;
				}
			}
		}

		static float[] vectorize(Object  val, POPValueType type)
		{
			POPValue v = val as POPValue;
			float[] vu = null;
			if (v != null) {
				// Resulting lengths are 1 for Integer and Float, 2 for Point and Size, and 4 for
				// Rect; other types and non-POPValue objects give null.
				switch (type) {
				case POPValueType.Integer:
				case POPValueType.Float:
					vu = new_cg_float(v.FloatValue);
					break;
				case POPValueType.Point:
					vu = new_cg_point(v.PointFValue);
					break;
				case POPValueType.Size:
					vu = new_cg_size(v.SizeFValue);
					break;
				case POPValueType.Rect:
					vu = new_cg_rect(v.RectangleFValue);
					break;
				default:
					break;
				}
			}
			return vu;
		}



		public static float[] POPUnbox(object value, ref POPValueType animationType, ref int count, bool validate)
		{
			// A null value resets count to 0, so the next non-null value sets the type and count
			// afresh.
			if (value == null) {  
				count = 0;
				return null;
			} else { 
				POPValueType type = POPSelectValueType(value, ref kPOPAnimatableSupportTypes, kPOPAnimatableSupportTypes.Length);
				if (type == POPValueType.Unknown) {
					Console.WriteLine ("BOOHOO");
				}
					
				type = POPSelectValueType(value, ref kPOPAnimatableSupportTypes, kPOPAnimatableSupportTypes.Length);
				if (type == POPValueType.Unknown) {
					throw new Exception ("Unsuported value");
				}


				float[] vec = vectorize(value, type);

				// The first value decides the animation's type and count; for example, a Point
				// sets count to 2. When validate is true, later values must match that count, or
				// an exception is thrown.
				if (animationType == POPValueType.Unknown || count == 0) {
					animationType = type;
					if (vec != null) {
						count = vec.Length;
					}

				} else if (validate) {
					if (count != vec.Length) {
						throw new Exception ("Invalid value");
					}
				}
				return vec; 
			} 
		}
			
		static float[] new_cg_float(float f)
		{
			float[] v = new float[1];
			v [0] = f;
			return v;
		}

		static float[] new_cg_size(CGSize s)
		{ 
			float[] v = new float[2];
			v [0] = (float)s.Width;
			v [1] = (float)s.Height;
			return v;
		}

		static float[] new_cg_rect(CGRect  s)
		{
			float[] v = new float[4];
			v [0] = (float)s.X;
			v [1] = (float)s.Y;
			v [2] = (float)s.Width;
			v [3] = (float)s.Height;
			return v;
		}

		static float[] new_cg_point(CGPoint p)
		{
			float[] v = new float[2];
			v [0] = (float)p.X;
			v [1] = (float)p.Y;
			return v;
		}


	}
}
