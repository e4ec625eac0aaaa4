using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Mylib
{
	// HTTP file downloads through .NET's WebClient, whose errors are WebException texts such as
	// "The remote server returned an error: (404) Not Found.". A failed download leaves no file.
	public static class WebHelpers
	{
		public static bool get_file_sync(string url, string dest, out int code, out string msg, Dictionary<string,string> hdrs)
		{
			try {
				using(WebClient client = new WebClient()) {
					if(hdrs != null)
						foreach(var key in hdrs.Keys)
							client.Headers.Add(key, hdrs[key]);
					client.DownloadFile(url, dest);
				}
				code = 200;
				msg = "OK";
				return true;
			} catch(WebException ex) {
				var r = ex.Response as HttpWebResponse;
				code = r == null ? 0 : (int)r.StatusCode;
				msg = ex.Message;
				File.Delete(dest);
				return false;
			}
		}

		// percent as it comes in, then done(true) or error(message), on a thread of the pool
		public static void get_file_async(string url, string dest, Action<int> percent, Action<bool> done, Action<string> error)
		{
			WebClient client = new WebClient();
			client.DownloadProgressChanged += (s, e) => percent(e.ProgressPercentage);
			client.DownloadFileCompleted += (s, e) => {
				client.Dispose();
				if(e.Error == null) {
					done(true);
					return;
				}
				File.Delete(dest);
				error(e.Error.Message);
			};
			client.DownloadFileAsync(new Uri(url), dest);
		}

		public static byte[] GetMultipartFormData(Dictionary<string,string> postParameters, string boundary)
		{
			var sb = new StringBuilder();
			foreach(var p in postParameters)
				sb.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", boundary, p.Key, p.Value);
			sb.AppendFormat("--{0}--\r\n", boundary);
			return Encoding.UTF8.GetBytes(sb.ToString());
		}
	}
}
