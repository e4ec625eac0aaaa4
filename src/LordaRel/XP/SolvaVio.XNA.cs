/*
 * Provides extension helpers for OpenTK vectors, matrices and quaternions and for CoreAnimation's
 * CATransform3D: angle-unit conversions, quaternion-to-matrix and axis-angle conversions, and
 * float/double/nfloat copies of matrices. Matrices are read and written cell by cell through get
 * and m4_set, indexed (row, column) from 0, in a row-vector layout where row 3 holds translation
 * and column 3 holds perspective. Decompose splits a matrix into perspective, translation, scale,
 * skew and Euler rotation values stored in a DecomposedType. recompose rebuilds a matrix from
 * those values with Translate3d, Rotate3d and Scale3d. Matrix4 is a struct, so every helper that
 * takes it by value changes and returns a copy, leaving the caller's matrix untouched.
 */
using System;
using System.Linq;
using OpenTK;
using CoreAnimation;

namespace LordaRel.XP {
/// <summary>
/// All members are static; most are extension methods, so they are called as if they were instance
/// methods of the OpenTK and CoreAnimation types.
/// </summary>
public static class TorsazaExtensions {
		
	public static double deg2rad( double d ) {
		return d * Math.PI / 180.0;
	}
	
	public static double rad2deg( double r ) {
		return r * 180.0 / Math.PI;
	}
	
	/// <summary>
	/// A full turn is 400 grads, so 90 degrees gives 100 grads.
	/// </summary>
	public static double deg2grad( double d ) {
		return d * 400.0 / 360.0;
	}

	public static double grad2deg( double g ) {
		return g * 360.0 / 400.0;
	}

	public static double turn2deg( double t ) {
		return t * 360.0;
	}

	public static double deg2turn( double d ) {
		return d / 360.0;
	}
	
	/// <summary>
	/// Half a turn is π radians or 200 grads, so r = π gives 200.
	/// </summary>
	public static double rad2grad( double r ) {
		
		return r * 200.0 / Math.PI;
	}
	
	public static double grad2rad( double g ) {
		
		return g * Math.PI / 200.0;
	}
	

	/// <summary>
	/// Writes a rotation into the upper 3x3 of an identity matrix using doubled quaternion
	/// products, and the result is a pure rotation only when q has unit length. Example for 90°
	/// about Z, q = (0, 0, 0.7071, 0.7071): z2 = 1.4142, wz2 = 1 and zz2 = 1, so M11 = 0, M12 = 1,
	/// M21 = -1, M22 = 0 and M33 = 1, which means row 0 (the image of X) becomes (0, 1, 0).
	/// </summary>
	public static Matrix4 ToMatrix2(this OpenTK.Quaternion q ) {
		// calculate coefficients
	    float x2 = q.X + q.X;
	    float y2 = q.Y + q.Y;
	    float z2 = q.Z + q.Z;

	    float wx2 = q.W * x2;
	    float wy2 = q.W * y2;
	    float wz2 = q.W * z2;
	    float xx2 = q.X * x2;
	    float xy2 = q.X * y2;
	    float xz2 = q.X * z2;
	    float yy2 = q.Y * y2;
	    float yz2 = q.Y * z2;
	    float zz2 = q.Z * z2;

		// Starting from identity keeps row 3 and column 3 at their identity values, so the result
		// has no translation and no perspective.
		Matrix4 m = Matrix4.Identity;
 
	    m.M11 = 1f - (yy2 + zz2);
	    m.M21 =      (xy2 - wz2);
	    m.M31 =      (xz2 + wy2);

	    m.M12 =      (xy2 + wz2);
	    m.M22 = 1f - (xx2 + zz2);
	    m.M32 =      (yz2 - wx2);

	    m.M13 =      (xz2 - wy2);
	    m.M23 =      (yz2 + wx2);
	    m.M33 = 1f - (xx2 + yy2);

		return m;
	}
	
	/// <summary>
	/// Uses the same formula as the float overload, but every product is taken in double and only
	/// the final cells are narrowed to float.
	/// </summary>
	public static Matrix4 ToMatrix2(this OpenTK.Quaterniond q ) {
		// calculate coefficients
	    double x2 = q.X + q.X;
	    double y2 = q.Y + q.Y;
	    double z2 = q.Z + q.Z;

	    double wx2 = q.W * x2;
	    double wy2 = q.W * y2;
	    double wz2 = q.W * z2;
	    double xx2 = q.X * x2;
	    double xy2 = q.X * y2;
	    double xz2 = q.X * z2;
	    double yy2 = q.Y * y2;
	    double yz2 = q.Y * z2;
	    double zz2 = q.Z * z2;

		Matrix4 m = Matrix4.Identity;
 
	    m.M11 = (float)(1.0 - (yy2 + zz2));
	    m.M21 = (float)(     (xy2 - wz2));
	    m.M31 = (float)(     (xz2 + wy2));

	    m.M12 = (float)(     (xy2 + wz2));
	    m.M22 = (float)(1.0 - (xx2 + zz2));
	    m.M32 = (float)(     (yz2 - wx2));

	    m.M13 = (float)(     (xz2 - wy2));
	    m.M23 = (float)(     (yz2 + wx2));
	    m.M33 = (float)(1.0 - (xx2 + yy2));

		return m;
	}

	/// <summary>
	/// Goes through an axis and angle, so the output depends on what ToAxisAngle returns. Both
	/// values are narrowed to float before the matrix is built.
	/// </summary>
	public static Matrix4 ToMatrix4(this OpenTK.Quaterniond q ) {
		Vector3d axis;
		double angle;
		
		q.ToAxisAngle(out axis, out angle );
		
		var m = Matrix4.CreateFromAxisAngle( (Vector3)axis, (float)angle );
		return m;
	}


	/// <summary>
	/// Unlike ToMatrix4, this keeps double precision end to end.
	/// </summary>
	public static Matrix4d ToMatrix4d(this OpenTK.Quaterniond q ) {
		Vector3d axis;
		double angle;
		
		q.ToAxisAngle(out axis, out angle );
		
		var m = Matrix4d.CreateFromAxisAngle( axis, angle );
		return m;
	}
	
	/// <summary>
	/// Rotates vec by computing q · v · conj(q), with v being a pure quaternion (W = 0). vec is
	/// normalized first, so the result always has the length of a rotated unit vector, not the
	/// length of vec.
	/// </summary>
	public static Vector3d mul(this OpenTK.Quaterniond q, Vector3d vec) {
		Vector3d vn = new Vector3d( vec );
		vn.Normalize();
		Quaterniond vecQuat, resQuat;

		// 0 w因为垂直vector
		vecQuat = new Quaterniond();
		vecQuat.X = vn.X;
		vecQuat.Y = vn.Y;
		vecQuat.Z = vn.Z;
		vecQuat.W = 0.0;
		// Multiplication order matters: v is multiplied by the conjugate first, and q is applied
		// on the left on the next line.
		resQuat = vecQuat * q.getConjugate();
		resQuat = q * resQuat;

		return new Vector3d(resQuat.X, resQuat.Y, resQuat.Z);
	}
	
	/// <summary>
	/// For a unit quaternion the conjugate is its inverse, which is why mul can use it to undo q.
	/// </summary>
	public static Quaterniond getConjugate(this OpenTK.Quaterniond q) {
		return new Quaterniond(-q.X, -q.Y, -q.Z, q.W);
	}
	
	/// <summary>
	/// Builds the shortest-arc rotation that turns direction u into direction v. Both inputs are
	/// normalized locally, so only their directions count.
	/// </summary>
	public static Quaterniond QuaternionFromTwoVectors(Vector3d u, Vector3d v) {
		u.Normalize();
		v.Normalize();
		
		// Rounding can push the dot product of two unit vectors slightly past ±1, which would make
		// Acos return NaN, so it is clamped first.
		var cos_theta = Math.Max(-1.0, Math.Min(1.0, Vector3d.Dot (u, v)));
		var angle = Math.Acos(cos_theta);
		var w = Vector3d.Cross(u, v);
		// The cross product is zero when u and v are the same or opposite. Example: u = (1,0,0), v
		// = (-1,0,0) gives angle π; since |u.X| < |u.Z| is false, UnitZ is crossed with u, giving
		// axis (0,-1,0). When u equals v the angle is 0, so the chosen axis has no effect.
		if (w.LengthSquared == 0) {
			// Parallel vectors: any axis perpendicular to u will do.
			w = Vector3d.Cross(u, Math.Abs(u.X) < Math.Abs(u.Z) ? Vector3d.UnitX : Vector3d.UnitZ);
		}
		w.Normalize();
	 
		Quaterniond q = Quaterniond.FromAxisAngle(w, angle);
		return q;
	}
	
	/// <summary>
	/// Copies cell by cell and narrows each double to float, so precision is lost and very large
	/// values can become infinity.
	/// </summary>
	public static Matrix4 ToMatrix4(this Matrix4d m) {
		return new Matrix4(
			(float)m.M11,
	        (float)m.M12,
	        (float)m.M13,
	        (float)m.M14,

	        (float)m.M21,
	        (float)m.M22,
	        (float)m.M23,
	        (float)m.M24,

	        (float)m.M31,
	        (float)m.M32,
	        (float)m.M33,
	        (float)m.M34,

	        (float)m.M41,
	        (float)m.M42,
	        (float)m.M43,
	        (float)m.M44
		);
	}

	/// <summary>
	/// Widens each float to double, which is exact.
	/// </summary>
	public static Matrix4d ToMatrix4d(this Matrix4 m) {
		return new Matrix4d(
			(double)m.M11,
	        (double)m.M12,
	        (double)m.M13,
	        (double)m.M14,

	        (double)m.M21,
	        (double)m.M22,
	        (double)m.M23,
	        (double)m.M24,

	        (double)m.M31,
	        (double)m.M32,
	        (double)m.M33,
	        (double)m.M34,

	        (double)m.M41,
	        (double)m.M42,
	        (double)m.M43,
	        (double)m.M44
		);
	}
	
	/// <summary>
	/// Returns ascl·a + bscl·b, computed in double and narrowed per component. Decompose uses it to
	/// subtract a projection, e.g. Combine(row1, row0, 1, -d) gives row1 − d·row0.
	/// </summary>
	public static Vector3 Combine(this Vector3 a, Vector3 b, double ascl, double bscl) {
		Vector3 result;
		result.X = (float)((ascl * a.X) + (bscl * b.X));
		result.Y = (float)((ascl * a.Y) + (bscl * b.Y));
		result.Z = (float)((ascl * a.Z) + (bscl * b.Z));
		return result;
	}
	
	/// <summary>
	/// Treats p as a row vector, out = p * m; m.get(row, column) indexes the cells.
	/// </summary>
	public static Vector4 MulPointByMatrix(this Vector4 p, Matrix4 m) { 
		Vector4 _out;
		_out.X = p.X * m.get(0,0) + p.Y * m.get(1,0) + p.Z * m.get(2,0) + p.W * m.get(3,0);
		_out.Y = p.X * m.get(0,1) + p.Y * m.get(1,1) + p.Z * m.get(2,1) + p.W * m.get(3,1);
		_out.Z = p.X * m.get(0,2) + p.Y * m.get(1,2) + p.Z * m.get(2,2) + p.W * m.get(3,2);
		_out.W = p.X * m.get(0,3) + p.Y * m.get(1,3) + p.Z * m.get(2,3) + p.W * m.get(3,3);
  
		return _out;
	}
	
	/// <summary>
	/// Maps (row, column) indices 0–3 to M11…M44. Any index outside 0–3, in either position, falls
	/// through and returns 0 instead of throwing.
	/// </summary>
	public static float get(this Matrix4 m, int v1, int v2) {
		switch( v1 ) {
		case 0:
			switch( v2 ) {
			case 0: return m.M11;
			case 1: return m.M12;
			case 2: return m.M13;
			case 3: return m.M14;
			}
		break;
		case 1: 
			switch( v2 ) {
			case 0: return m.M21;
			case 1: return m.M22;
			case 2: return m.M23;
			case 3: return m.M24;
			}
		break;
		case 2: 
			switch( v2 ) {
			case 0: return m.M31;
			case 1: return m.M32;
			case 2: return m.M33;
			case 3: return m.M34;
			}
		break;
		
		case 3: 
			switch( v2 ) {
			case 0: return m.M41;
			case 1: return m.M42;
			case 2: return m.M43;
			case 3: return m.M44;
			}
		break;
		}
		
		return 0;
	}
	
	/// <summary>
	/// Takes m by ref because Matrix4 is a struct. Indices outside 0–3 leave the matrix unchanged
	/// without an error.
	/// </summary>
	public static void m4_set(ref Matrix4 m, int v1, int v2, float value) {
		switch( v1 ) {
		case 0:
			switch( v2 ) {
			case 0: m.M11 = value;break;
			case 1: m.M12 = value;break;
			case 2: m.M13 = value;break;
			case 3: m.M14 = value;break;
			}
		break;
		case 1: 
			switch( v2 ) {
			case 0: m.M21 = value;break;
			case 1: m.M22 = value;break;
			case 2: m.M23 = value;break;
			case 3: m.M24 = value;break;
			}
		break;
		case 2: 
			switch( v2 ) {
			case 0: m.M31 = value;break;
			case 1: m.M32 = value;break;
			case 2: m.M33 = value;break;
			case 3: m.M34 = value;break;
			}
		break;
		
		case 3: 
			switch( v2 ) {
			case 0: m.M41 = value;break;
			case 1: m.M42 = value;break;
			case 2: m.M43 = value;break;
			case 3: m.M44 = value;break;
			}
		break;
		}
	}

	/// <summary>
	/// Narrows the value to float, so callers can pass doubles from trigonometry directly.
	/// </summary>
	public static void m4_set(ref Matrix4 m, int v1, int v2, double value) {
		m4_set( ref m, v1, v2, (float)value);
	}

	/// <summary>
	/// Indices outside 0–3 return 0.
	/// </summary>
	public static float get(this Vector4 v, int v1) {
		switch( v1 ) {
		case 0: return v.X;
		case 1: return v.Y;
		case 2: return v.Z;
		case 3: return v.W;
		}
		
		return 0;
	}
	
	/// <summary>
	/// An index outside 0–3 leaves v unchanged.
	/// </summary>
	public static void v4_set(ref Vector4 v, int v1, float value) { 
		switch( v1 ) {
		case 0: v.X = value; break;
		case 1: v.Y = value; break;
		case 2: v.Z = value; break;
		case 3: v.W = value; break;
		}		 
	}
	
	/// <summary>
	/// Adds tx·row0 + ty·row1 + tz·row2 to row 3, which equals T · m in the row-vector layout, so
	/// the translation is applied before m's own transform. Example: identity with tx = 5 gives M41
	/// = 5.
	/// </summary>
	public static Matrix4 Translate3d(this Matrix4 m, double tx, double ty, double tz) { 
		m4_set( ref m, 3,0,  m.get(3,0) + tx * m.get(0,0) + ty * m.get(1,0) + tz * m.get(2,0)); 
		m4_set( ref m, 3,1,  m.get(3,1) + tx * m.get(0,1) + ty * m.get(1,1) + tz * m.get(2,1)); 
		m4_set( ref m, 3,2,  m.get(3,2) + tx * m.get(0,2) + ty * m.get(1,2) + tz * m.get(2,2)); 
		m4_set( ref m, 3,3,  m.get(3,3) + tx * m.get(0,3) + ty * m.get(1,3) + tz * m.get(2,3)); 
		return m;	
	}
	
	/* Adds scaling to matrix(i.e. result = matrix * scale-matrix) */
	public static Matrix4 ScaleNonUniform(this Matrix4 m, double sx, double sy) {
		// Multiplies row 0 by sx and row 1 by sy, which is the product diag(sx, sy, 1, 1) · m. Row
		// 3 (translation) is not touched.
		m4_set( ref m, 0,0,  m.get(0,0) * sx);
		m4_set( ref m, 0,1,  m.get(0,1) 	* sx);
		m4_set( ref m, 0,2,  m.get(0,2) 	* sx);
		m4_set( ref m, 0,3,  m.get(0,3) 	* sx);
		m4_set( ref m,1,0,   m.get(1,0) * sy);
		m4_set( ref m,1,1,   m.get(1,1) * sy);
		m4_set( ref m,1,2,   m.get(1,2) * sy);
		m4_set( ref m,1,3,   m.get(1,3) * sy);
		return m;	
	}
	
	/// <summary>
	/// Scales rows 0 and 1 through ScaleNonUniform, then row 2 by sz. This equals diag(sx, sy, sz,
	/// 1) · m.
	/// </summary>
	public static Matrix4 Scale3d(this Matrix4 m, double sx, double sy, double sz) {
		m = m.ScaleNonUniform(sx,sy);
		m4_set( ref m, 2,0,  m.get(2,0) * sz);
		m4_set( ref m, 2,1,  m.get(2,1) 	* sz);
		m4_set( ref m, 2,2,  m.get(2,2) 	* sz);
		m4_set( ref m,2,3,  m.get(2,3) * sz);

		return m;	
	}
	
	/* Add rotation to a transformation matrix. 
	   Matrix is post multiplied (as in gluRotate) 
	 */
	public static Matrix4 Rotate3d(this Matrix4 m, double x, double y, double z, double angle) {
		Matrix4 rotate;
		// The axis may have any length; only its direction is used.
		double mag = Math.Sqrt(x * x + y * y + z * z);
		double sinAngle, cosAngle;
		double xx, yy, zz, xy, yz, zx, xs, ys, zs;
		double oneMinusCos;

		// A zero-length axis has no direction, so m is returned unchanged instead of dividing by
		// zero.
		if (mag == 0.0) {
			return m;
		}

		/* Rotation matrix is normalized */
		if (mag != 1.0) {
			// After normalization an axis such as (0, 2, 0) becomes exactly (0, 1, 0), which lets
			// it take one of the single-axis branches below.
			x /= mag;
			y /= mag;
			z /= mag;
		}
		// The angle is given in degrees and converted here; recompose therefore passes rad2deg of
		// its stored radians.
		angle = deg2rad(angle);
		sinAngle = Math.Sin(angle);
		cosAngle = Math.Cos(angle);

		// A default Matrix4 is all zeros, so each branch must set all sixteen cells, including the
		// 1 in cell (3,3).
		rotate = new Matrix4();


		// These exact-axis branches produce the same matrix as the general formula for that axis,
		// but avoid its extra products. Example for Z at 90°: row 0 = (0, 1, 0) and row 1 = (-1,
		// 0, 0), so X turns into Y.
		if (x == 1 && y == 0 && z == 0) {
			m4_set( ref rotate, 0,0, 1.0);
			m4_set( ref rotate, 0,1, 0.0);
			m4_set( ref rotate, 0,2, 0.0);
			m4_set( ref rotate, 1,0, 0.0);
			m4_set( ref rotate, 1,1, cosAngle);
			m4_set( ref rotate, 1,2, sinAngle);
			m4_set( ref rotate, 2,0, 0.0);
			m4_set( ref rotate, 2,1, -sinAngle);
			m4_set( ref rotate, 2,2, cosAngle);
			m4_set( ref rotate, 0,3, 0.0);
			m4_set( ref rotate, 1,3, 0.0);
			m4_set( ref rotate, 2,3, 0.0);
			m4_set( ref rotate, 3,0, 0.0);
			m4_set( ref rotate, 3,1, 0.0);
			m4_set( ref rotate, 3,2, 0.0);
			m4_set( ref rotate, 3,3, 1.0);
		} else if (x == 0 && y == 1 && z == 0) {
			m4_set( ref rotate, 0,0, cosAngle);
			m4_set( ref rotate, 0,1, 0.0);
			m4_set( ref rotate, 0,2, -sinAngle);
			m4_set( ref rotate, 1,0, 0.0);
			m4_set( ref rotate, 1,1, 1.0);
			m4_set( ref rotate, 1,2, 0.0);
			m4_set( ref rotate, 2,0, sinAngle);
			m4_set( ref rotate, 2,1, 0.0);
			m4_set( ref rotate, 2,2, cosAngle);
			m4_set( ref rotate, 0,3, 0.0);
			m4_set( ref rotate, 1,3, 0.0);
			m4_set( ref rotate, 2,3, 0.0);
			m4_set( ref rotate, 3,0, 0.0);
			m4_set( ref rotate, 3,1, 0.0);
			m4_set( ref rotate, 3,2, 0.0);
			m4_set( ref rotate, 3,3, 1.0);
		} else if (x == 0 && y == 0 && z == 1) {
			m4_set(ref rotate, 0,0,  cosAngle);
			m4_set(ref rotate,0,1,  sinAngle);
			m4_set(ref rotate,0,2,  0.0);
			m4_set(ref rotate,1,0,  -sinAngle);
			m4_set(ref rotate,1,1,  cosAngle);
			m4_set(ref rotate,1,2,  0.0);
			m4_set(ref rotate,2,0,  0.0);
			m4_set(ref rotate,2,1,  0.0);
			m4_set(ref rotate, 2,2, 1.0);
			m4_set(ref rotate,0,3,  0.0);
			m4_set(ref rotate,1,3,  0.0);
			m4_set(ref rotate,2,3,  0.0);
			m4_set(ref rotate, 3,0, 0.0);
			m4_set(ref rotate,3,1,  0.0);
			m4_set(ref rotate,3,2,  0.0);
			m4_set(ref rotate,3,3,  1.0);
		} else {
			// Axis-angle rotation in the same row-vector layout as the special cases: the diagonal
			// is (1−cos)·axis² + cos, and the off-diagonal cells add or subtract axis·sin.
			oneMinusCos = 1.0 - cosAngle;
		    xx = x * x;
			yy = y * y; 
		    zz = z * z; 
		    xy = x * y;
			yz = y * z; 
		    zx = z * x; 
		    xs = x * sinAngle;
			ys = y * sinAngle;
			zs = z * sinAngle;
			m4_set(ref rotate,0,0,   (oneMinusCos * xx) + cosAngle);
			m4_set(ref rotate,0,1, (oneMinusCos * xy) + zs);
			m4_set(ref rotate,0,2,  (oneMinusCos * zx) - ys);
			m4_set(ref rotate,1,0,  (oneMinusCos * xy) - zs);
			m4_set(ref rotate,1,1,  (oneMinusCos * yy) + cosAngle); 
			m4_set(ref rotate,1,2, (oneMinusCos * yz) + xs);
			m4_set(ref rotate,2,0,  (oneMinusCos * zx) + ys);
			m4_set(ref rotate,2,1,  (oneMinusCos * yz) - xs);
			m4_set(ref rotate,2,2,  (oneMinusCos * zz) + cosAngle); 
			m4_set(ref rotate,0,3,  0.0);
			m4_set(ref rotate,1,3,  0.0);
			m4_set(ref rotate,2,3,  0.0);
			m4_set(ref rotate,3,0,  0.0);
			m4_set(ref rotate,3,1,  0.0);
			m4_set(ref rotate,3,2,  0.0);
			m4_set(ref rotate,3,3,  1.0);
	    
		}
		
		// The rotation is placed on the left, so for row vectors it is applied before m's existing
		// transform. recompose depends on this to stack its steps.
		m = rotate * m;
		return m;
	}
	
	/* Rotate euler angle */
	public static Matrix4 Rotate3d(this Matrix4 m, double rx, double ry, double rz) {
		// Angles are given in degrees. The matrix is built as Rz · Ry · Rx, so a row vector is
		// rotated about Z first, then Y, then X.
		rx = deg2rad(rx); ry = deg2rad(ry); rz = deg2rad(rz);
		Matrix4 rotate;
		// Starts from all zeros, so every cell is set explicitly below.
		rotate = new Matrix4();

		double s = Math.Sin( rz );
		double c = Math.Cos( rz );

		// Rotation about Z by rz, in the same layout as the Z case of the axis-angle overload.
		m4_set(ref rotate, 0,0, c);
		m4_set(ref rotate, 0,1, s);
		m4_set(ref rotate, 0,2, 0.0);
		m4_set(ref rotate, 1,0, -s);
		m4_set(ref rotate, 1,1, c);
		m4_set(ref rotate, 1,2, 0.0);
		m4_set(ref rotate, 2,0, 0.0);
		m4_set(ref rotate, 2,1, 0.0);
		m4_set(ref rotate, 2,2, 1.0);
		m4_set(ref rotate, 0,3, 0.0);
		m4_set(ref rotate, 1,3, 0.0);
		m4_set(ref rotate, 2,3, 0.0);
		m4_set(ref rotate, 3,0, 0.0);
		m4_set(ref rotate, 3,1, 0.0);
		m4_set(ref rotate, 3,2, 0.0);
		m4_set(ref rotate, 3,3, 1.0);

		
		// This matrix is reused for the Y and then the X rotation; each use rewrites all sixteen
		// cells, so no values carry over between them.
		Matrix4 inner = new Matrix4();

		s = Math.Sin( ry );
		c = Math.Cos( ry );
		
		// Rotation about Y by ry.
		m4_set(ref inner, 0, 0, c);
		m4_set(ref inner, 0, 1, 0.0);
		m4_set(ref inner, 0, 2, -s);
		m4_set(ref inner, 1, 0, 0);
		m4_set(ref inner, 1, 1, 1.0);
		m4_set(ref inner, 1, 2, 0.0);
		m4_set(ref inner, 2, 0, s);
		m4_set(ref inner, 2, 1, 0.0);
		m4_set(ref inner, 2, 2, c);
		m4_set(ref inner, 0, 3, 0.0);
		m4_set(ref inner, 1, 3, 0.0);
		m4_set(ref inner, 2, 3, 0.0);
		m4_set(ref inner, 3, 0, 0.0);
		m4_set(ref inner, 3, 1, 0.0);
		m4_set(ref inner, 3, 2, 0.0);
		m4_set(ref inner, 3, 3, 1.0);


		// Ry is placed after Rz.
		rotate *= inner;
		
		
		s = Math.Sin( rx );
		c = Math.Cos( rx );

		// Rotation about X by rx, overwriting the Y rotation just used.
		m4_set(ref inner, 0, 0, 1);
		m4_set(ref inner, 0, 1, 0.0);
		m4_set(ref inner, 0, 2, 0.0);
		m4_set(ref inner, 1, 0, 0.0);
		m4_set(ref inner, 1, 1, c);
		m4_set(ref inner, 1, 2, s);
		m4_set(ref inner, 2, 0, 0.0);
		m4_set(ref inner, 2, 1, -s);
		m4_set(ref inner, 2, 2, c);
		m4_set(ref inner, 0, 3, 0.0);
		m4_set(ref inner, 1, 3, 0.0);
		m4_set(ref inner, 2, 3, 0.0);
		m4_set(ref inner, 3, 0, 0.0);
		m4_set(ref inner, 3, 1, 0.0);
		m4_set(ref inner, 3, 2, 0.0);
		m4_set(ref inner, 3, 3, 1.0);


		
		// The result is now Rz · Ry · Rx.
		rotate *= inner;

		// Unlike the axis-angle overload, this appends the rotation to the right of m, so it is
		// applied after m's existing transform.
		m *= rotate;
		return m;
	}
	
	/// <summary>
	/// Compares every cell exactly, so a matrix that differs from identity only by rounding error
	/// returns false.
	/// </summary>
	public static bool IsIdentity(this Matrix4 m) {
		return 
		(
			(m.get(0,0) == 1 && m.get(0,1) == 0 && m.get(0,2) == 0 && m.get(0,3) == 0) &&
			(m.get(1,0) == 0 && m.get(1,1) == 1 && m.get(1,2) == 0 && m.get(1,3) == 0) &&
			(m.get(2,0) == 0 && m.get(2,1) == 0 && m.get(2,2) == 1 && m.get(2,3) == 0) &&
			(m.get(3,0) == 0 && m.get(3,1) == 0 && m.get(3,2) == 0 && m.get(3,3) == 1));
	}
	
	/// <summary>
	/// Wraps the bool overload and discards its result. If decomposition fails, every field keeps
	/// its default of zero.
	/// </summary>
	public static DecomposedType Decompose(this Matrix4 m) {
		DecomposedType decomp = new DecomposedType();

		// These defaults only matter if decomposition fails, and an identity matrix always
		// succeeds: it yields the same values of 1 again.
		if (IsIdentity(m)) {
			decomp.perspectiveW = decomp.scaleX = decomp.scaleY = decomp.scaleZ = 1;
		}
	
		// Fills decomp in place; DecomposedType is a class, so the caller sees the writes.
		Decompose( m, decomp );
		
		return decomp;
	}
	
	/// <summary>
	/// Splits mat into perspective, translation, scale, skew and rotation, writing each into
	/// result, and returns false when M44 is zero or the upper 3x3 is singular. Fields that are
	/// written before an early return keep their values. Rotations are stored in radians.
	/// </summary>
	public static bool Decompose(this Matrix4 mat, DecomposedType result) {
		
		Matrix4 locmat;
		locmat = new Matrix4();
		
		locmat = mat;		
		
		/* Normalize the matrix. */
		if (locmat.get(3,3) == 0) {
			return false;
		}
	    
	    // Divides every cell by M44 so that M44 becomes 1. Cell (3,3) is visited last, so every
	    // other cell is divided by the original M44. Example: M44 = 2 and M11 = 4 give M11 = 2 and
	    // M44 = 1.
	    for (int i = 0; i < 4; i++) {
			for (int j = 0; j < 4; j++) {
				m4_set( ref locmat, i,j, locmat.get(i,j) / locmat.get(3,3) );
			}
	    }

		/* perspectiveMatrix is used to solve for perspective, but it also provides
		* an easy way to test for singularity of the upper 3x3 component.
		*/
		Matrix4 perspectiveMatrix;
		// Holds the normalized matrix with column 3 set to (0, 0, 0, 1), which removes perspective
		// and leaves the affine part.
		perspectiveMatrix = new Matrix4();
		
		perspectiveMatrix = locmat;
		for (int i = 0; i < 3; i++) {
			m4_set(ref perspectiveMatrix, i, 3, 0f);
		}
		
		m4_set(ref perspectiveMatrix, 3,3, 1f);
	    
	    // A zero determinant means the upper 3x3 cannot be split into independent scale and
	    // rotation, so decomposition stops.
	    if (perspectiveMatrix.Determinant == 0) {
			return false;
	    }

		/* First, isolate perspective.  This is the messiest. */
		if (locmat.get(0,3) != 0 || locmat.get(1,3) != 0 || locmat.get(2,3) != 0) {
			/* rightHandSide is the right hand side of the equation.*/
			Vector4 rightHandSide;
			// Column 3 of the normalized matrix holds the perspective terms.
			rightHandSide.X = locmat.get(0,3);
			rightHandSide.Y = locmat.get(1,3);
			rightHandSide.Z = locmat.get(2,3);
			rightHandSide.W = locmat.get(3,3);
			
			/* Solve the equation by inverting perspectiveMatrix and multiplying
			* rightHandSide by the inverse.  (This is the easiest way, not
			* necessarily the best.)
			*/
		
		
			Matrix4 inversePerspectiveMatrix;

			// The determinant test above ensures this matrix can be inverted.
			inversePerspectiveMatrix = perspectiveMatrix;
			inversePerspectiveMatrix.Invert();		// inverse()

			Matrix4 transposedInversePerspectiveMatrix;
			transposedInversePerspectiveMatrix = inversePerspectiveMatrix;
			transposedInversePerspectiveMatrix.Transpose();

			
			Vector4 perspectivePoint; // Vector4 resulting point
			// Multiplying the row vector by the transposed inverse is the same as multiplying the
			// inverse by the column vector, which solves for the perspective values.
			perspectivePoint = rightHandSide.MulPointByMatrix( transposedInversePerspectiveMatrix );

			result.perspectiveX = perspectivePoint.get( 0);
			result.perspectiveY = perspectivePoint.get( 1);
			result.perspectiveZ = perspectivePoint.get( 2);
			result.perspectiveW = perspectivePoint.get( 3);
			
			/* Clear the perspective partition */
			m4_set(ref locmat, 0,3, 0f); m4_set(ref locmat, 1,3, 0f); m4_set(ref locmat, 2,3, 0f);
			// Resets column 3 to (0, 0, 0, 1) so that the steps below only see the affine part.
			m4_set(ref locmat, 3,3, 1f);

		} else {
			/* No perspective. */
			result.perspectiveX = result.perspectiveY = result.perspectiveZ = 0;
			// Without perspective terms, the values stored are those of identity.
			result.perspectiveW = 1;	
		}
		
		/* Next take care of translation (easy). */
		result.translateX = locmat.get( 3,0); m4_set(ref locmat, 3,0, 0f);
		result.translateY = locmat.get( 3,1); m4_set(ref locmat, 3,1, 0f);
		result.translateZ = locmat.get( 3,2); m4_set(ref locmat, 3,2, 0f);

		// Translation has already been read from row 3 and cleared. The rows of the upper 3x3 are
		// copied out so they can be made orthonormal one at a time.
		Vector3[] row = new Vector3[3];
		
		/* Now get scale and shear. */
		for (int i = 0; i < 3; i++) {
			row[i].X = locmat.get(i,0);
			row[i].Y = locmat.get(i,1);
			row[i].Z = locmat.get(i,2);
		}
		
		
		/* Compute X scale factor and normalize first row. */
		result.scaleX = row[0].Length;
		// Worked example: row0 = (2,0,0) and row1 = (1,3,0) give scaleX = 2, row0 = (1,0,0),
		// skewXY = 1, row1 = (0,3,0), scaleY = 3, and finally skewXY = 1/3.
		row[0].Normalize();
		
		/* Compute XY shear factor and make 2nd row orthogonal to 1st. */
		result.skewXY = Vector3.Dot( row[0], row[1] );
		// Removes the part of row 1 that lies along row 0, so that row 1 becomes orthogonal to row
		// 0.
		row[1] = row[1].Combine( row[0], 1.0, -result.skewXY);
		
		/* Now, compute Y scale and normalize 2nd row. */
		result.scaleY = row[1].Length;
		row[1].Normalize();
        // The skew was measured against the unscaled row; dividing by scaleY expresses it relative
        // to that scale.
        result.skewXY /= result.scaleY;

		/* Compute XZ and YZ shears, orthogonalize 3rd row. */
		result.skewXZ = Vector3.Dot( row[0], row[2] );
		// Row 2 has its row-0 component removed and then its row-1 component, which leaves it
		// orthogonal to both.
		row[2] = row[2].Combine( row[0], 1.0, -result.skewXZ );
		result.skewYZ = Vector3.Dot( row[1], row[2] );
		row[2] = row[2].Combine( row[1], 1.0, -result.skewYZ );

		/* Next, get Z scale and normalize 3rd row. */
		result.scaleZ = row[2].Length;
		row[2].Normalize();

        // Both skews involving Z are expressed relative to scaleZ, in the same way as skewXY.
        result.skewXZ /= result.scaleZ;
        result.skewYZ /= result.scaleZ;
        

		/* At this point, the matrix (in rows[]) is orthonormal.
		* Check for a coordinate system flip.  If the determinant
		* is -1, then negate the matrix and the scaling factors.
		*/
		Vector3 pdum3;
		// A negative triple product means the rows form a left-handed basis (a mirror).
		pdum3 = Vector3.Cross( row[1], row[2] );
		// Flipping the sign of all three scales and rows together keeps the product of scale and
		// rotation the same, while the rows become a proper rotation.
		if (Vector3.Dot( row[0], pdum3 ) < 0) {
			result.scaleX *= -1f;
			result.scaleY *= -1f;
			result.scaleZ *= -1f;
			
			for (int i = 0; i < 3; i++) {
				row[i].X *= -1f;
				row[i].Y *= -1f;
				row[i].Z *= -1f;
			}
		}
		

		/* Now, get the rotations out. */
		result.rotateY = (float)Math.Asin(-row[0].Z);
	    // rotateY comes from the Z component of row 0. When its cosine is nonzero, X and Z are
	    // found from the remaining row components. Only an exact zero cosine takes the second
	    // branch, which folds the whole rotation into rotateX.
	    if (Math.Cos(result.rotateY) != 0) {
			result.rotateX = (float)Math.Atan2(row[1].Z, row[2].Z);
			result.rotateZ = (float)Math.Atan2(row[0].Y, row[0].X);
		} else {
			result.rotateX = (float)Math.Atan2(-row[2].X, row[1].Y);
			result.rotateZ = 0;
		}
	    
		return true;
	}
	
	
	
	
	/* Recompose a matrix from decomp */
	public static Matrix4 recompose(this Matrix4 m, DecomposedType decomp, bool useEulerAngle)
	{
		// The incoming m is ignored; the result is always built from identity.
		m = OpenTK.Matrix4.Identity;
		
		/* Apply perspective */
		m4_set(ref m, 0,3, decomp.perspectiveX);
		// Sets column 3 to the perspective values, matching where Decompose read them.
		m4_set(ref m, 1,3, decomp.perspectiveY);
		m4_set(ref m, 2,3, decomp.perspectiveZ);
		m4_set(ref m, 3,3, decomp.perspectiveW);

		/* Apply translation */
		m = m.Translate3d(decomp.translateX, decomp.translateY, decomp.translateZ);

		// Each call to Rotate3d puts its rotation on the left of the matrix, and the scaling below
		// does the same. The final product is therefore S · Rz · Ry · Rx · T · P, so a row vector
		// is scaled first and translated last.
		if( !useEulerAngle ) {
		} else {
			
			// Decompose stores radians, while Rotate3d expects degrees.
			m = m.Rotate3d(1, 0, 0, rad2deg(decomp.rotateX));
	
			/* Apply rotation */
			m = m.Rotate3d(0, 1, 0, rad2deg(decomp.rotateY));
			// When useEulerAngle is false, no rotation is applied at all.
			m = m.Rotate3d(0, 0, 1, rad2deg(decomp.rotateZ));
	    } 
	    
	    if (decomp.skewYZ > 0) { 
	    }
        
	    if (decomp.skewXZ > 0) { 
		}
        
	    if (decomp.skewXY > 0) { 
	    }
        
	    /* Apply scaling */
	    m = m.Scale3d(decomp.scaleX, decomp.scaleY, decomp.scaleZ);

		// Skew values in decomp do not affect the result.
		return m;
	}
	
	
	/// <summary>
	/// Splits the Vector4d from the other overload into an axis (Xyz) and an angle in radians (W).
	/// </summary>
	public static void ToAxisAngleHD(this OpenTK.Quaterniond q, out Vector3d axis, out double angle) {
        Vector4d axisangle = ToAxisAngleHD(q);
        axis = axisangle.Xyz;
        angle = axisangle.W;
    }
	
    // aa.W以弧度为单位。
    public static Vector4d ToAxisAngleHD(this OpenTK.Quaterniond q) {
        // Normalizes only when |W| is greater than 1, which would make Acos return NaN. Any other
        // input is used as given, so a non-unit q yields an axis that is not of unit length.
        if (Math.Abs(q.W) > 1.0f)
            q.Normalize();

        Vector4d aa;
        aa = new Vector4d();

        // Example: q = (0, 0, 0.7071, 0.7071) gives angle 2·acos(0.7071) = π/2, den = 0.7071, and
        // axis (0, 0, 1).
        aa.W = 2.0 * Math.Acos(q.W); // angle
        // For a unit quaternion, this value is the sine of half the angle, and dividing xyz by it
        // gives the axis. The value is rounded through float.
        double den = (float)Math.Sqrt(1.0 - q.W * q.W); // 四元数相应位置的平分根是正弦.
        // A near-zero sine means the angle is near zero or a full turn, so any axis gives nearly
        // the same rotation, and dividing would amplify noise.
        if (den > 0.0001f)
            aa.Xyz = q.Xyz / den; // xyz axis
        else {
            // This occurs when the angle is zero. 
            // Not a problem: just set an arbitrary normalized axis. 
            aa.Xyz = OpenTK.Vector3d.UnitX;
        }
        
        return aa;
    }
	
	/// <summary>
	/// Copies mRC to M(R+1)(C+1) cell for cell, without transposing, and narrows each value to
	/// float.
	/// </summary>
	public static Matrix4 ToMatrix4(this CATransform3D tx) {
		return new Matrix4( 
			(float)tx.m11, (float)tx.m12, (float)tx.m13, (float)tx.m14,
			(float)tx.m21, (float)tx.m22, (float)tx.m23, (float)tx.m24,
			(float)tx.m31, (float)tx.m32, (float)tx.m33, (float)tx.m34,
			(float)tx.m41, (float)tx.m42, (float)tx.m43, (float)tx.m44
		);
	}
	
	/// <summary>
	/// Is the inverse of the CATransform3D conversion above. Cells keep their positions and are
	/// converted to nfloat.
	/// </summary>
	public static CATransform3D ToTransform(this Matrix4 m) {
		var t = new CATransform3D();
		t.m11 = (nfloat)m.M11;
		t.m12 = (nfloat)m.M12;
		t.m13 = (nfloat)m.M13;
		t.m14 = (nfloat)m.M14;
		
		t.m21 = (nfloat)m.M21;
		t.m22 = (nfloat)m.M22;
		t.m23 = (nfloat)m.M23;
		t.m24 = (nfloat)m.M24;
		
		t.m31 = (nfloat)m.M31;
		t.m32 = (nfloat)m.M32;
		t.m33 = (nfloat)m.M33;
		t.m34 = (nfloat)m.M34;
		
		t.m41 = (nfloat)m.M41;
		t.m42 = (nfloat)m.M42;
		t.m43 = (nfloat)m.M43;
		t.m44 = (nfloat)m.M44;

		return t;
	}
	
}

/// <summary>
/// Holds the results of Decompose: rotations in radians, skews relative to the matching scale,
/// translation from row 3 and perspective from column 3. It is a class, so the bool Decompose
/// overload fills the instance the caller passes in.
/// </summary>
public class DecomposedType {
	
	public float scaleX;
    public float scaleY, scaleZ;
    public float skewXY, skewXZ, skewYZ;
    public float rotateX, rotateY, rotateZ;
    public float quaternionX, quaternionY, quaternionZ, quaternionW;
    public float translateX, translateY, translateZ;
    public float perspectiveX, perspectiveY, perspectiveZ, perspectiveW;
    
}


}
