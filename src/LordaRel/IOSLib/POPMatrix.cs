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
			double r = Math.Atan2 (t.m12, t.m11);
			t.m11 = (nfloat)(scale.X * Math.Cos (r)); t.m12 = (nfloat)(scale.X * Math.Sin (r));
			t.m21 = (nfloat)(-scale.Y * Math.Sin (r)); t.m22 = (nfloat)(scale.Y * Math.Cos (r));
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
			t.m11 = (nfloat)(s.X * Math.Cos (angle)); t.m12 = (nfloat)(s.X * Math.Sin (angle));
			t.m21 = (nfloat)(-s.Y * Math.Sin (angle)); t.m22 = (nfloat)(s.Y * Math.Cos (angle));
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
			double r = Math.Atan2 (m.M12, m.M11);
			m.M11 = (float)(scale.X * Math.Cos (r)); m.M12 = (float)(scale.X * Math.Sin (r));
			m.M21 = (float)(-scale.Y * Math.Sin (r)); m.M22 = (float)(scale.Y * Math.Cos (r));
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
			m.M11 = (float)(s.X * Math.Cos (angle)); m.M12 = (float)(s.X * Math.Sin (angle));
			m.M21 = (float)(-s.Y * Math.Sin (angle)); m.M22 = (float)(s.Y * Math.Cos (angle));
			mesh.view_Transform = m;
		}

		// Lengths of the x and y axis rows.
		static CGPoint scale_of (double m11, double m12, double m21, double m22)
		{
			return new CGPoint (Math.Sqrt (m11 * m11 + m12 * m12), Math.Sqrt (m21 * m21 + m22 * m22));
		}
	}
}
