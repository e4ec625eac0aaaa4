/*
 * Serves files below /mida/lists to authenticated requests under /lists/. parse_url runs first and
 * sets the pathname and configname fields that do_headers then hands to send_file. A bad URL and a
 * missing authentication both get the auth error response.
 */
using System;
using System.IO;

using FenneRo;

namespace LordaRel.CS
{
	/**
	 * This Web Service serves the base templates
	 * 
	*/
	class WebLists : WebModule
	{
		string pathname;
		string configname;
		string urlbase = "/lists"; // can't be a property. need in C-derived-classes
		string workdir = "/mida/lists";

		public WebLists()
		{
		}
		
		public override object Clone()
		{
			object ret = new WebLists();
			return ret;
		}
		
		public static new void imsg(string format, params object[] args)
		{
			string ss = String.Format(format, args);
			clib.webmsg("{0}", ss);
		}
		
		public override bool do_headers(WebSvc w)
		{
			bool ret;

			if(!parse_url(w.url)){
				ret = Web.auth_error(w);
			}
			else if(!(w.auth_got)) {
				ret = Web.auth_error(w);
			}
			else {
				ret = w.send_file(pathname,configname,false);
			}
			
			return ret;
		}

		public override bool do_body(WebSvc w)
		{
			bool ret=true;
			return ret;
		}
		
		public override string myname()
		{
			string ret="WebLists";
			return ret;
		}
		
		public override bool isforme(string path, string url)
		{
			imsg("isforme [{0}]", path);
			if(path.StartsWith(urlbase)) // only checks the "Part" here.
				return true;
			
			return false;
		}
		
		
		public override void dropconnection(WebSvc w)
		{
		}
		
		/// <summary>
		/// Example: "/lists/a/b.htm?x=1" gives pathname "/mida/lists/a/b.htm" and configname
		/// "/a/b.htm". "/lists/docs/" becomes docs/index.htm when that file exists. The method
		/// rejects anything not under /lists/ or containing "..".
		/// </summary>
		private bool parse_url(string p)
		{
			if(!p.StartsWith(urlbase+"/") || p.Contains(".."))
				return false;
			
			string up = p.Substring(urlbase.Length+1);
			int ind = up.IndexOf('?');
			if(ind>=0)
			{
				up = up.Substring(0,ind);
			}
			
			pathname = workdir+"/"+up;
			
			// special for rootlets
			configname = "/"+up;
			
			if(pathname.EndsWith("/"))
				if(File.Exists(pathname+"index.htm"))
			{
				// fixup.
				up+="index.htm";
				pathname = workdir + "/"+up;
				configname = "/"+up;
			}
			
			return true;
		}
	}
}
