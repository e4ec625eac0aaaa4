using System;
using System.Net.Sockets;
using System.IO;
using FenneRo;
using LordaRel.XP;

namespace LordaRel.CS
{
	class WebWorkshop : WebModule
	{
		private string pathname;
		private string configname;
		private string urlbase = "/";
		private string workdir = "/mida/web";

		public static string data_root = CSApp.stash_root;

		public WebWorkshop()
		{
			workdir = data_root+workdir;
		}
		public override object Clone()
		{
			return new WebWorkshop();
		}
		#region Action Items
		public static void imsg(string format, params object[] args)												// IMSG
		{
			String buf = String.Format(format, args);
			clib.webmsg("{0}", buf);
		}
		public override bool do_headers(WebSvc w)
		{
			if(!parse_url(w.url))
				return Web.auth_error(w);

			if(!w.auth_got)
			{
				return Web.auth_error(w);
			}

			return w.send_file(this.pathname, configname, false);
		}
		public override bool do_body(WebSvc w)
		{
			return true;
		}
		public override string myname()
		{
			return "WebWorkshop";
		}
		public override bool isforme(string path, string url)													// ISFORME
		{
			imsg("isforme [{0}]", path);

    	    return true;
		}

		public override bool tpl_cmd(WebSvc w, string s)
		{
			return true;
		}

		public override bool tpl_replace(WebSvc w, string s)
		{
			return false;
		}
		public override bool do_data(WebSvc w, byte[] inbf, int inlen)											// DO_DATA
		{
			return true;
		}
		public override void dropconnection(WebSvc w)
		{
		}
		#endregion
		#region Parse Request

		private bool parse_url(string p) //any directory will be a URL (minus our web root)
		{
			//hack to tidy self called URLs
			string buf = "."+p;
			int i = buf.IndexOf('?');
			if(i>=0)
			{
				buf = buf.Substring(0,i);
			}	
			if(buf.StartsWith("./")) buf = buf.Substring(2);
			
			this.pathname = this.workdir+"/"+buf;
			this.configname = "/"+buf;
			if(pathname.EndsWith("/") && System.IO.File.Exists(pathname+"index.htm")) 
			{
				buf += "index.htm";
				this.pathname = this.workdir+"/"+buf;
				this.configname = "/"+buf;
			}

			return in_workdir(this.pathname);
		}

		private bool in_workdir(string path)
		{
			try
			{
				string sep = Path.DirectorySeparatorChar.ToString();
				string root = Path.GetFullPath(this.workdir);
				if(!root.EndsWith(sep))
					root += sep;
				string full = Path.GetFullPath(path);
				return full.StartsWith(root, StringComparison.Ordinal) || full + sep == root;
			}
			catch(Exception)
			{
				return false;
			}
		}

		#endregion
	}
}
