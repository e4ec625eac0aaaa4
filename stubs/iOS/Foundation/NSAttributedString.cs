// Stand-in for Foundation's NSAttributedString (iOS): a string with text attributes (for CoreText lines).
using System;
using CoreText;

namespace Foundation
{
	public partial class NSAttributedString : NSObject
	{
		public NSAttributedString (string str) { Value = str ?? ""; }
		public NSAttributedString (string str, CTStringAttributes attributes) : this (str) { host_attributes = attributes; }

		internal CTStringAttributes host_attributes;
		public string Value { get; private set; }
		public nint Length { get { return Value.Length; } }
	}
}
