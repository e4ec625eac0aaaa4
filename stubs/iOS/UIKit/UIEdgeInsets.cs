// Stand-in for UIKit's UIEdgeInsets (iOS): insets from a rectangle's four edges.
using System;

namespace UIKit
{
	public partial struct UIEdgeInsets
	{
		public nfloat Top, Left, Bottom, Right;
		public static readonly UIEdgeInsets Zero;

		public UIEdgeInsets (nfloat top, nfloat left, nfloat bottom, nfloat right)
		{
			Top = top; Left = left; Bottom = bottom; Right = right;
		}
	}
}
