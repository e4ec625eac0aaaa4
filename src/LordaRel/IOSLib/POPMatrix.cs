using System;
using OpenTK;
using CoreGraphics;
using CoreAnimation;

namespace LordaRel.IOSLib
{
	/// <summary>
	/// Scale and z rotation read from and written into a layer transform or a mesh view_Transform.
	/// Both are row-vector matrices, so the first two rows are the scaled, rotated x and y axes;
	/// a write keeps the other part (rotation or scale) and everything else in the matrix.
	/// </summary>
	public static class POPMatrix
	{
		public static CGPoint POPLayerGetScaleXY (CALayer layer)
		{
			var t = layer.Transform;
			return scale_of (t.m11, t.m12, t.m21, t.m22);
		}

		public static void POPLayerSetScaleXY (CALayer layer, CGPoint scale)
		{
			var t = layer.Transform;
			var a = axes (scale.X, scale.Y, Math.Atan2 (t.m12, t.m11));
			t.m11 = (nfloat)a [0]; t.m12 = (nfloat)a [1]; t.m21 = (nfloat)a [2]; t.m22 = (nfloat)a [3];
			layer.Transform = t;
		}

		public static float POPLayerGetRotation (CALayer layer)
		{
			var t = layer.Transform;
			return (float)Math.Atan2 (t.m12, t.m11);
		}

		public static void POPLayerSetRotation (CALayer layer, float angle)
		{
			var t = layer.Transform;
			var s = scale_of (t.m11, t.m12, t.m21, t.m22);
			var a = axes (s.X, s.Y, angle);
			t.m11 = (nfloat)a [0]; t.m12 = (nfloat)a [1]; t.m21 = (nfloat)a [2]; t.m22 = (nfloat)a [3];
			layer.Transform = t;
		}

		public static CGPoint POPMeshGetScaleXY (GLMesh mesh)
		{
			var m = mesh.view_Transform;
			return scale_of (m.M11, m.M12, m.M21, m.M22);
		}

		public static void POPMeshSetScaleXY (GLMesh mesh, CGPoint scale)
		{
			var m = mesh.view_Transform;
			var a = axes (scale.X, scale.Y, Math.Atan2 (m.M12, m.M11));
			m.M11 = (float)a [0]; m.M12 = (float)a [1]; m.M21 = (float)a [2]; m.M22 = (float)a [3];
			mesh.view_Transform = m;
		}

		public static float POPMeshGetRotation (GLMesh mesh)
		{
			var m = mesh.view_Transform;
			return (float)Math.Atan2 (m.M12, m.M11);
		}

		public static void POPMeshSetRotation (GLMesh mesh, float angle)
		{
			var m = mesh.view_Transform;
			var s = scale_of (m.M11, m.M12, m.M21, m.M22);
			var a = axes (s.X, s.Y, angle);
			m.M11 = (float)a [0]; m.M12 = (float)a [1]; m.M21 = (float)a [2]; m.M22 = (float)a [3];
			mesh.view_Transform = m;
		}

		// Lengths of the x and y axis rows.
		static CGPoint scale_of (double m11, double m12, double m21, double m22)
		{
			return new CGPoint (Math.Sqrt (m11 * m11 + m12 * m12), Math.Sqrt (m21 * m21 + m22 * m22));
		}

		// The x and y axis rows (m11, m12, m21, m22) for scale sx, sy and rotation r.
		static double[] axes (double sx, double sy, double r)
		{
			return new double[] { sx * Math.Cos (r), sx * Math.Sin (r), -sy * Math.Sin (r), sy * Math.Cos (r) };
		}
	}
}
