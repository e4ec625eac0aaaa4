// Stand-in for Foundation's NSString (iOS): an immutable string object.
using System;

namespace Foundation
{
	public partial class NSString : NSObject, IComparable<NSString>
	{
		readonly string value;

		public NSString (string str) { value = str ?? ""; }

		public nint Length { get { return value.Length; } }

		public static implicit operator NSString (string str) { return str == null ? null : new NSString (str); }
		public static explicit operator string (NSString str) { return str?.value; }

		public static bool operator == (NSString a, NSString b) { return ReferenceEquals (a, b) || (a is object && b is object && a.value == b.value); }
		public static bool operator != (NSString a, NSString b) { return !(a == b); }
		public int CompareTo (NSString o) { return string.CompareOrdinal (value, o?.value); }
		public override bool Equals (object o) { return o is NSString s && s.value == value; }
		public override int GetHashCode () { return value.GetHashCode (); }
		public override string ToString () { return value; }
		public override string Description { get { return value; } }
	}
}
