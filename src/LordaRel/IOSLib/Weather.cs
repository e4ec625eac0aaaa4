/*
 * Two download helpers that report failure through their return value instead of throwing.
 */
using System;
using System.Net;
using System.IO;

using Newtonsoft.Json;

using OpenTK;
using CoreGraphics;
using UIKit;


namespace LordaRel.IOSLib
{
	public partial class Weather
	{
		/// <summary>
		/// Returns the response body, or "ERROR: " plus the exception text on any failure, so
		/// callers must check that prefix; the request times out after 5 seconds.
		/// </summary>
		public static string web_request (string url, out string reason)
		{
			reason = "no warning";
			try {
				// Create the web request
				HttpWebRequest request = WebRequest.Create (url) as HttpWebRequest;

				request.Accept = "application/json";
				request.Timeout = 5 * 1000;

				// Get response
				var response = request.GetResponse ();
				StreamReader reader = new StreamReader (response.GetResponseStream ());
				string result = reader.ReadToEnd ();

				response.Close ();

				return result;
			} catch (Exception e) {
				return "ERROR: " + e.ToString ();
			}
		}

		/// <summary>
		/// The URL goes through WebHosts.url first; on failure the error is logged and an empty
		/// array is returned.
		/// </summary>
		public static byte[] get_request (string url, out string reason)
		{
			byte[] result = new byte[0];
			reason = "";
			try {
				using (var client = new WebClient ()) {
					result = client.DownloadData (WebHosts.url (url));
				}
			} catch (Exception exception) {
				OBLADOR.Log.imsg ("download error: " + exception.ToString ());
			}
			return result;
		}
	}
}
