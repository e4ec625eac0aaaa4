// Stand-in for Foundation's NSIndexPath (iOS, UIKit additions): a section and a row.
using System;

namespace Foundation
{
	public partial class NSIndexPath : NSObject
	{
		// int, as every caller reads them
		public int Section { get; private set; }
		public int Row { get; private set; }

		public static NSIndexPath FromRowSection (nint row, nint section) { return new NSIndexPath { Row = (int)row, Section = (int)section }; }

		public override bool Equals (object o) { return o is NSIndexPath p && p.Row == Row && p.Section == Section; }
		public override int GetHashCode () { return HashCode.Combine (Row, Section); }
		public override string Description { get { return "{" + Section + ", " + Row + "}"; } }
	}
}
