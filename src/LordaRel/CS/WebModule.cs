using System;
using FenneRo;

namespace LordaRel.CS
{
	/**
	 * One handler of the web server. WebSvc asks the modules of WebSvc.modlist in turn (isforme)
	 * and runs a clone of the first that accepts, for one request.
	*/
	public abstract class WebModule : ICloneable
	{
		public abstract object Clone();
		public abstract bool do_headers(WebSvc w);		// the request line and headers are in
		public abstract bool do_body(WebSvc w);			// the whole body is in
		public abstract string myname();
		public abstract bool isforme(string path, string url);	// path is the url less its query
		public abstract void dropconnection(WebSvc w);

		public virtual bool do_data(WebSvc w, byte[] inbf, int inlen)		// a piece of the body
		{
			return true;
		}
		public virtual bool tpl_cmd(WebSvc w, string s)
		{
			return false;
		}
		// one line of a template page; false leaves it to WebSvc to send the line as it is
		public virtual bool tpl_replace(WebSvc w, string s)
		{
			return false;
		}

		public static void imsg(string format, params object[] args)
		{
			clib.webmsg("{0}", string.Format(format, args));
		}
	}
}
