// Stand-in for Foundation's NSUrl (iOS): a URL, or a file path as a file URL.
using System;

namespace Foundation
{
	public partial class NSUrl : NSObject
	{
		readonly Uri uri;

		public NSUrl (string urlString) { uri = new Uri (urlString, UriKind.RelativeOrAbsolute); }
		public static NSUrl FromFilename (string path) { return new NSUrl (new Uri (System.IO.Path.GetFullPath (path)).AbsoluteUri); }

		public string AbsoluteString { get { return uri.IsAbsoluteUri ? uri.AbsoluteUri : uri.OriginalString; } }
		public string Path { get { return !uri.IsAbsoluteUri ? uri.OriginalString : uri.IsFile ? uri.LocalPath.TrimEnd ('/') : Uri.UnescapeDataString (uri.AbsolutePath); } }

		internal Uri host_uri { get { return uri; } }
		public override string Description { get { return AbsoluteString; } }
	}
}
