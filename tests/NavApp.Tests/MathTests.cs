using System;
using LordaRel.C2D;
using LordaRel.XP;
using OpenTK;
using Xunit;

namespace NavApp.Tests
{
	public class MathTests
	{
		[Fact]
		public void touch_distance_is_plain_not_squared ()
		{
			Assert.Equal (5, MathStd.dist2_pt_pt (new CCPoint (3, 4), new CCPoint (0, 0)), 6);
		}

		[Fact]
		public void distance_to_a_caliper_line_is_to_the_segment ()
		{
			var a = new Vector3d (0, 0, 0);
			var b = new Vector3d (2, 0, 0);
			Assert.Equal (1, MathStd.dist_pt_line (new Vector3d (1, 1, 0), a, b), 9);
			Assert.Equal (5, MathStd.dist_pt_line (new Vector3d (5, 4, 0), a, b), 9);
		}

		[Fact]
		public void trackball_quaternion_turns_the_first_vector_onto_the_second ()
		{
			Vector3 v1 = Vector3.Normalize (new Vector3 (1, 0, 1));
			Vector3d r = Vector3d.Transform (Vector3d.UnitZ, MathStd.new_Quaterniond (Vector3.UnitZ, v1));
			Assert.Equal (v1.X, r.X, 5);
			Assert.Equal (v1.Y, r.Y, 5);
			Assert.Equal (v1.Z, r.Z, 5);
			Assert.Equal (Quaterniond.Identity, MathStd.new_Quaterniond (v1, v1));
		}

		[Fact]
		public void status_line_scale_is_short ()
		{
			Assert.Equal ("11.2M", MathStd.format_scale (11200000));
			Assert.Equal ("45k", MathStd.format_scale (45000));
		}
	
		// the globe's orientation goes to the shader as a matrix: a quarter turn about z takes x to y
		[Fact]
		public void orientation_quaternion_becomes_the_rotation_matrix ()
		{
			var q = Quaterniond.FromAxisAngle (Vector3d.UnitZ, TorsazaExtensions.deg2rad (90));
			Vector4d x = Vector4d.Transform (Vector4d.UnitX, q.ToMatrix4d ());
			Assert.Equal (0, x.X, 6);
			Assert.Equal (1, x.Y, 6);
			Assert.Equal (1, q.mul (Vector3d.UnitX).Y, 6);
			Assert.Equal (90, MathStd.todegrees (Math.PI / 2), 9);
		}
	}
}
