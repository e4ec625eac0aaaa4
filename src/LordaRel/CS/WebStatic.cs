using System;

namespace LordaRel.CS
{
	/**
	 * The last module of WebSvc.modlist: the files of the app bundle, for the urls that no module
	 * before it answered (WebWorkshop passes on what its folder does not hold).
	*/
	class WebStatic : WebModule
	{
		public override object Clone()
		{
			return new WebStatic();
		}
		public override bool do_headers(WebSvc w)
		{
			string p = w.url.Split('?')[0];
			if(p.Contains(".."))
				return Web.auth_error(w);
			return w.send_file(CSApp.resource(p.TrimStart('/')), p, false);
		}
		public override bool do_body(WebSvc w)
		{
			return true;
		}
		public override string myname()
		{
			return "WebStatic";
		}
		public override bool isforme(string path, string url)
		{
			return true;
		}
		public override void dropconnection(WebSvc w)
		{
		}
	}
}
