// Stand-in for UIKit's UIWebView (iOS): holds the page it was given; not rendered, `views` shows the page's text.
using System;
using System.Text.RegularExpressions;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	public partial class UIWebView : UIView
	{
		string text = "";

		public UIWebView () { }
		public UIWebView (CGRect frame) : base (frame) { }

		public void LoadHtmlString (string htmlString, NSUrl baseUrl)
		{
			var s = Regex.Replace (htmlString ?? "", "<(script|style|head)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			s = Regex.Replace (s, "<[^>]*>", " ");
			text = Regex.Replace (System.Net.WebUtility.HtmlDecode (s), "\\s+", " ").Trim ();
		}

		public override string host_describe () { return text.Length == 0 ? "" : "\"" + (text.Length > 120 ? text.Substring (0, 120) + "..." : text) + "\""; }
	}
}
