// Stand-in for Foundation's NSIndexPath (iOS, UIKit additions): a section and a row.
using System;

namespace Foundation
{
	public partial class NSIndexPath : NSObject
	{
		public nint Section { get; private set; }
		public nint Row { get; private set; }
		public nint Item { get { return Row; } }

		public static NSIndexPath FromRowSection (nint row, nint section) { return new NSIndexPath { Row = row, Section = section }; }
		public static NSIndexPath FromItemSection (nint item, nint section) { return FromRowSection (item, section); }

		public override bool Equals (object o) { return o is NSIndexPath p && p.Row == Row && p.Section == Section; }
		public override int GetHashCode () { return HashCode.Combine (Row, Section); }
		public override string Description { get { return "{" + Section + ", " + Row + "}"; } }
	}
}
