using System;
using FenneRo;

namespace LordaRel.CS
{
	// Building the answer of a WebSvc: the status and header lines go out at once, the body that
	// wp gathers goes out at WebSvc.body_send.
	public static class Web
	{
		public static bool any_header(WebSvc w, string type, string status)
		{
			return any_header(w, type, status, -1, true);
		}

		public static bool any_header(WebSvc w, string type, string status, int len)
		{
			return any_header(w, type, status, len, false);
		}

		// len -1: the caller sends the body in chunks, or with counted set the length of the
		// gathered body is sent at body_send
		public static bool any_header(WebSvc w, string type, string status, int len, bool counted)
		{
			w.body_counted = counted;
			string s = "HTTP/1.1 " + status + "\r\nContent-Type: " + type + "\r\n";
			if(!counted)
				s += len >= 0 ? "Content-Length: " + len + "\r\n" : "Transfer-Encoding: chunked\r\n";
			return w.chan.write(s);
		}

		// a header line, with its "\r\n"
		public static bool wh(WebSvc w, string format, params object[] args)
		{
			return w.chan.write(string.Format(format, args));
		}

		// text for the body
		public static void wp(WebSvc w, string format, params object[] args)
		{
			w.body.Append(args.Length == 0 ? format : string.Format(format, args));
		}

		// 401 asks for a login; with the right one it is 403
		public static bool auth_error(WebSvc w)
		{
			any_header(w, "text/plain", w.auth_got ? "403 Forbidden" : "401 Unauthorized");
			if(!w.auth_got)
				wh(w, "WWW-Authenticate: Basic realm=\"{0}\"\r\n", clib.Product_Name());
			wp(w, "not allowed: {0}\n", w.url);
			w.body_send();
			return false;
		}

		public static bool simple_error(WebSvc w, string msg)
		{
			any_header(w, "text/plain", "500 Internal Server Error");
			wp(w, "{0}\n", msg);
			w.body_send();
			return false;
		}

		public static string slash_start(string s)
		{
			return s.StartsWith("/") ? s : "/" + s;
		}
	}
}
