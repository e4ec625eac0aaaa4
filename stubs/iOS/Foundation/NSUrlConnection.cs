// Stand-in for Foundation's NSUrlConnection, NSUrlRequest and NSUrlResponse (iOS): synchronous HTTP through .NET's HttpClient.
using System;
using System.Net.Http;

namespace Foundation
{
	public enum NSUrlRequestCachePolicy : ulong { UseProtocolCachePolicy = 0, ReloadIgnoringLocalCacheData = 1, ReturnCacheDataElseLoad = 2, ReturnCacheDataDontLoad = 3 }

	public partial class NSUrlRequest : NSObject
	{
		public NSUrlRequest (NSUrl url) : this (url, NSUrlRequestCachePolicy.UseProtocolCachePolicy, 60) { }
		public NSUrlRequest (NSUrl url, NSUrlRequestCachePolicy cachePolicy, double timeoutInterval)
		{
			Url = url;
			CachePolicy = cachePolicy;
			TimeoutInterval = timeoutInterval;
		}

		public NSUrl Url { get; private set; }
		public NSUrlRequestCachePolicy CachePolicy { get; private set; }
		public double TimeoutInterval { get; private set; }
	}

	public partial class NSUrlResponse : NSObject
	{
		public NSUrl Url { get; internal set; }
	}

	public partial class NSUrlConnection : NSObject
	{
		// the body of any answer, or null (with the error) when no answer came
		public static NSData SendSynchronousRequest (NSUrlRequest request, out NSUrlResponse response, out NSError error)
		{
			response = null;
			error = null;
			try {
				using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds (request.TimeoutInterval > 0 ? request.TimeoutInterval : 60) })
				using (var answer = client.GetAsync (request.Url.host_uri).GetAwaiter ().GetResult ()) {
					var bytes = answer.Content.ReadAsByteArrayAsync ().GetAwaiter ().GetResult ();
					response = new NSUrlResponse { Url = request.Url };
					return NSData.FromArray (bytes);
				}
			} catch (Exception e) {
				error = new NSError (NSError.NSUrlErrorDomain, -1004, e.Message);
				return null;
			}
		}
	}
}
