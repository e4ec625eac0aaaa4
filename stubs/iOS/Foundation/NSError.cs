// Stand-in for Foundation's NSError (iOS): an error domain, code and description.
using System;

namespace Foundation
{
	public partial class NSError : NSObject
	{
		public static readonly NSString CocoaErrorDomain = new NSString ("NSCocoaErrorDomain");
		public static readonly NSString NSUrlErrorDomain = new NSString ("NSURLErrorDomain");

		public NSError (NSString domain, nint code) : this (domain, code, null) { }
		internal NSError (NSString domain, nint code, string description)
		{
			Domain = (string)domain;
			Code = code;
			LocalizedDescription = description ?? Domain + " error " + code;
		}

		public string Domain { get; private set; }
		public nint Code { get; private set; }
		public string LocalizedDescription { get; private set; }
		public override string Description { get { return LocalizedDescription; } }
	}
}
