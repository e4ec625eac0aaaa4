/*
 * Delegates that map a parameter t to a point p and a vector n in 2D, or in 3D to p, n and an
 * extra vector t.
 */
using System;

using OpenTK;

using CoreGraphics;
using Foundation;
using ObjCRuntime;
using UIKit;


namespace LordaRel.IOSLib
{
	public struct SegmentSubdivision
	{
		public Vector2 p;
		public Vector2 n;
	}

	public struct SegmentSubdivision3D
	{
		public Vector3 p;
		public Vector3 n;
		public Vector3 t;
	}

	public delegate SegmentSubdivision SegmentSubdivider(Single t);
	public delegate SegmentSubdivision3D SegmentSubdivider3D(Single t);
}
