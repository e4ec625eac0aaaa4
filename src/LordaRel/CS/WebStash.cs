using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Net.Sockets;
using System.IO;
using FenneRo;
using FenneRo.Extensions;
using Newtonsoft.Json;
using LordaRel.IOSLib;


namespace LordaRel.CS
{
	public class WebStash : WebModule
	{
		public static List<String> stashes = new List<string>();
		public static Dictionary<string,IWebStashPlugin> modules = new Dictionary<string,IWebStashPlugin>();
		public static Dictionary<string,string> urls = new Dictionary<string,string>(); //all the base urls for a module
		private static string log_lock = "";
		

		private List<CMDS> cmds;
		public delegate bool del_cmd(WebSvc w);
		public WebSvc w;
		private string stash_url = "/stash";
		private string default_url = "/default";
		public string stash_base = CSApp.stash_root + "/stash";
		public string tpl_base = CSApp.resource("web");
		private SimpleStream putstream;
		public string api_path;
		public string module_url;
		public string stash_cmd;
		public string res_path;
		public string module_name;
		public IWebStashPlugin module;
		public bool as_icon = false;
		public bool as_api = false;
		public bool raw_stash = false;
		public static StashFiles stash_files;
		public static long last_active;
		public string put_reason = "200 no message";
		public StashEntry put_file;
		public enum wflag {W_NORM, W_ADMIN, W_LOGIN}
		public struct CMDS
		{
			public String cmd;
			public del_cmd myfn;
			public wflag myflags;
			public CMDS(String infn, del_cmd me, wflag flags) { cmd = infn; myfn = me; myflags = flags; }
		}

		public WebStash()
		{
			if(stash_files == null)
				stash_files = new StashFiles(stash_base, "junk");
			cmds_init();
		}

		#region Action Items
		public override bool do_headers(WebSvc w)
		{
			this.w = w;
			if(w.url=="/favicon.ico")
				return w.send_file(CSApp.resource("oak_nut.ico"), "favicon.ico", false);
			if(!parse_url(w.url))
				return Web.auth_error(w);
			if(!w.auth_got)
				return Web.auth_error(w);
			if(w.method == Wmethod.GET || w.method == Wmethod.PUT)
				last_active = clib.time();
			if(w.method == Wmethod.GET)
				return do_get();
			if(w.method == Wmethod.PUT)
				return do_put_start();
			if(w.method == Wmethod.POST)
				return true;
			return Web.auth_error(w);
		}
		public override bool do_body(WebSvc w)
		{
			imsg("Got END of body - webstash...");
			if(w.method == Wmethod.GET)
				return true;
			if(w.method == Wmethod.PUT)
				return do_put();
			if(w.method == Wmethod.POST)
				return do_post();
			return true;
		}
		public override string myname()																			
		{
			return "WebStash";
		}
		public override bool isforme(string path, string url)													
		{
			if(url == "/favicon.ico")
				return true;
			if(url.StartsWith(stash_url))
				return true;

			foreach(var k in stashes) // url /moo  name moo
				if(url.StartsWith(urls[k]))
					return true;
			return false;
		}
		public override bool do_data(WebSvc w, byte[] inbf, int inlen)											
		{
			if(putstream!=null)
				putstream.write(inbf, 0, inlen);
			return true;
		}
		public override void dropconnection(WebSvc w)
		{
			if(putstream!=null)
			{
				if(putstream.isopen)
				{
					clib.imsg("webdav: dropconnection called - deleting file we had open...");
					putstream.close();
					putstream.delete();
				}
			}
		}
		public override object Clone()
		{
			return new WebStash();
		}
		#endregion
		private void cmds_init()
		{
			cmds = new List<CMDS>();
			cmds.Add(new CMDS("cmd_list", cmd_list, wflag.W_ADMIN));
			cmds.Add(new CMDS("cmd_send_icon", cmd_send_icon, wflag.W_ADMIN));
			cmds.Add(new CMDS("cmd_deleteall", cmd_deleteall, wflag.W_ADMIN));
			cmds.Add(new CMDS("cmd_put", cmd_put, wflag.W_ADMIN));
		}

		public static void register_module(string name, IWebStashPlugin db)
		{
			stashes.Add(name);
			modules.Add(name, db);
			String url = "/"+name;
			urls.Add(name, url);
			stash_dirs(CSApp.stash_root + "/stash" + url);
		}
		public static void imsg(string format, params object[] args)												// IMSG
		{
			string buf = string.Format(format, args);
			clib.webmsg("{0}", buf);
		}
		#region Parse Request
		private bool stash_cmds()
		{
			bool ret = false;

			if(w.param_get("cmd").Length > 0)
				stash_cmd = "cmd_"+w.param_get("cmd");
			if(stash_cmd == "/")
				stash_cmd = "cmd_list";
			if(stash_cmd == "/deleteall")
				stash_cmd = "cmd_deleteall";
			if(as_icon)
				stash_cmd = "cmd_send_icon";

			if(module!=null)
			{
				bool b = false;
				try{
				b = module.stash_cmds(this, stash_cmd);
				}catch(Exception exe) { imsg("Exception in module stash_cmds {0} {1} {2}", stash_cmd, exe.Message, exe.ToString()); }
				if(b)
					return true;
			}

			foreach(var k in cmds)
			{
				try
				{
					if(stash_cmd == k.cmd)
					{
						imsg("xcmd: {0}", k.cmd);
						ret = k.myfn(w);
						break;
					}
				}
				catch(Exception exe) { imsg("Exception in function {0} {1} {2}", k.cmd, exe.Message, exe.ToString()); }
			}
			return ret;
		}
		private bool cmd_list(WebSvc w)
		{
			try
			{
			if(as_api)
			{
				Web.any_header(w, "application/json", "200 Ok", -1, true);
				string get_last = w.query.Get("list");	//could get param directly if didnt know
				list_any();
				w.body_send();						//send the content length based on our output

				return true;
			}

			string fname = stash_tpl(w, "list.htm");
			w.send_file (this.tpl_base+fname, fname, false);
			}catch(Exception exe) { Web.simple_error(w, "Crashed in cmd_list_api : "+exe.Message + "\n" + exe.ToString()); }
			return true;
		}
		void list_any()
		{
			List<StashEntry> ss = stash_files.list_any (api_path);

			Web.wp(w, "{0}", JsonConvert.SerializeObject(ss));
		}
		private bool cmd_send_icon(WebSvc w)
		{
			string normal_path = res_path;
			string icon = normal_path.Replace("/data", "/icon");

			if(!File.Exists(icon))
			{
				XP.XImage pm = XP.XImage.FromFile(normal_path);
				pm = pm.ResizeMax(120, 120);
				pm.SaveFileJpeg(icon);
			}
			return w.send_file(icon, icon, false);
		}
		private bool cmd_upload(WebSvc w)
		{
			string fname = stash_tpl(w, "upload.htm");
			w.send_file (this.tpl_base+fname, fname, false);
			return true;
		}
		public bool cmd_deleteall (WebSvc w)
		{
			if(as_api)
			{
				new StashFiles(stash_base, module_url).deleteall();
				Web.any_header(w, "application/json", "200 Ok", -1, true);
				w.body_send();
				return true;
			}
			return Web.auth_error(w);
		}
		public bool cmd_put (WebSvc w)
		{
			return do_put_receive(w, delegate(string fname, string put_filename, string res_path, string api_path, long t)
				{
					File.Move(put_filename, res_path);
					put_file = new StashEntry(api_path, fname, clib.file_size(res_path), t);
					log_stashed(fname+" added");
				});
		}
		private bool cmd_log (WebSvc w)
		{
			if(as_api)
			{
				Web.any_header(w, "application/json", "200 Ok", -1, true);
				return Web.auth_error(w);
			}

			string fname = stash_tpl(w, "log.htm");
			w.send_file (this.tpl_base+fname, fname, false);
			return true;
		}



		private bool parse_url(string p) //any directory will be a URL (minus our web root)
		{
			if(!check_safe(p))
				return false;
			if(!is_stash_url(p))
				return false;

			select_module(p);
			p = prcc_getparam(p);

			if(raw_access(p))
				return true;

			p = check_apicmd(p);

			res_path = resource_path(p);
			return true;
		}
		public bool do_get()
		{
			string fname = res_path;

			if (stash_cmds ())
				return true;

			if (stash_cmd == "/")	   //at most 1
				return cmd_list(w);

			if (stash_cmd == "/upload") //at most 1
				return cmd_upload(w);

			if (stash_cmd == "/log")
				return cmd_log(w);

			//everything else handled by the file settings
			return w.send_file(fname, fname, false);
		}
		public bool do_post()
		{
			stash_cmds ();

			return true;
		}
		public bool do_put()
		{
			stash_cmds ();

			//hook for more complicated puts 
			return true;
		}




		public bool do_put_start()
		{
			stash_cmd = "cmd_put";

			if(res_path.StartsWith(tpl_base))
			{
				put_reason = "423 locked";
				return false;
			}
			if(this.raw_stash==true)
			{
				put_reason = "423 locked";
				return false;
			}

			if(stash_files.Exists(res_path)) //re-open - delete supercedes current version
			{
				imsg("put: path already exists {0}", res_path);
				stash_files.Delete(res_path);
				put_reason = "204 put worked file overwritten";
			}
			else
			{
				//all OK not exist
			}
			clib.createpath(res_path);

			string reason;
			string fname = dl_name(res_path);
			stash_files.Eradicate(fname);
			putstream = open_raw(fname, false, false, out reason);
			if(putstream==null)
			{
			}

			return true;
		}
		public bool do_put_receive(WebSvc w, Action<string, string, string, string, long> cb)
		{
			if(putstream == null)
			{
				imsg("webstash: do_put() called,  stream is null {0}", put_reason);
				send_code(put_reason);
				return true;
			}
			imsg("webstash: do_put() called,  file closed {0}", put_reason);
			if(!putstream.close())
			{
				put_reason = "500 failed closing file examing log";
				putstream.delete();
			}
			else if(w.data_ok)
			{
				long t = clib.atol(w.head_get("XTimestamp"));	//as saved file closed
				if(t>0)
					File.SetLastWriteTimeUtc( dl_name(res_path), clib.unix_to_date(t));

				//callback - so each module can store this and keep track of the updated ones

				string fname = res_path.Substring( (stash_base+module_url+"/data/").Length);

				cb(fname, dl_name(res_path), res_path, api_path, t);   //pass put_filename for upload completion
			}

			//if we didnt get enough data ditch it - caller will take gap based on response code
			if(w.data_ok == false)
			{
				put_reason = "500 incomplete data received based on content length or chunks";
				imsg("webstash: Incomplete data, deleting file");
				clib.imsg("webstash: Incomplete data, deleting file");
				putstream.delete();
			}

			send_code(put_reason);
			return true;
		}
		#endregion

		/*********************************************************
		 * WebStash Internals
		 * **********************************************************/
		private bool check_safe(string p)
		{
			if(p.Contains(".."))
				return false;
			return true;
		}
		private string prcc_getparam(string p)
		{
			if(p.IndexOf("?")==-1)
				return p;

			string qry = p.Substring(p.IndexOf("?"));
			p = p.Substring(0, p.IndexOf("?"));

			if(qry.Contains("raw"))
				w.as_raw = true;

			return p;
		}
		private string prcc_api(string p)
		{
			api_path = p;
			if(w.as_api())
			{
				if(p.EndsWith("/api"))
				{
					p = p.Substring(0, p.IndexOf("/api"));
					api_path = p;
				}
				as_api = true;
			}
			return p;
		}
		private string prcc_icon(string p)
		{
			if(!p.EndsWith("/icon"))
				return p;

			p = p.Substring(0, p.IndexOf("/icon"));
			this.as_icon = true;
			return p;
		}
		private string resource_path(string p)//stat
		{
			string ret = "";
			p = p.Substring(module_url.Length);
			p = Web.slash_start(p);
			if(p.Length <=1)
				return ret;

			if(File.Exists(tpl_base+module_url+p))
			{
				ret = tpl_base + module_url + p;
			}
			else
			{
				ret = stash_base + module_url + "/data" + p;
			}
			return ret;
		}
		private bool raw_access(string p)
		{
			if(!p.StartsWith(stash_url)) //p==stash_url, stash_url+"/", raw startswith stash_url
				return false;

			p  = p.Substring(stash_url.Length);
			raw_stash = true;
			res_path = stash_base + p;
			return true;
		}
		private bool is_stash_url(string p)
		{
			if(p.StartsWith(default_url))
				return true;
			foreach(var k in stashes)
			{
				if(p.StartsWith(urls[k]))
				{
					module_name = k;
					return true;
				}
			}
			return false;
		}
		private void select_module(string path)
		{
			string[] parse = path.Split("?/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			module_name = parse[0];
			module_url="/"+parse[0];
			module = (IWebStashPlugin)modules[module_name].Clone();
		}
		private string check_apicmd(string p)
		{
			p = prcc_api(p);

			p = prcc_icon(p);

			stash_cmd = Web.slash_start(api_path.Substring(module_url.Length));

			return p;
		}
		#region other


		private string stash_tpl(WebSvc w, string fname)
		{
			//try the module specific version first
			string ret = module_url + "/"+ fname;
			if(File.Exists(this.tpl_base + ret)) return ret;

			//try the default specific version
			ret = default_url + "/"+fname;
			if(File.Exists(this.tpl_base + ret)) return ret;

			return fname;
		}
		#endregion
		#region entry modifications

		string dl_name(string path)
		{
			if(path.EndsWith("_dl"))
				return path;
			return path+"_dl";
		}
		#endregion
		public SimpleStream open_raw(string fname, bool isread, bool isappend, out string reason)
		{
			reason = "";

			string s = fname;

			SimpleStream f = new SimpleStream();
			if(f.open(s, isread, isappend, out reason)==false)
			{
				return null;
			}
			clib.imsg("ss.open WORKED {0} ", s);
			return f;
		}
	
		bool send_code( string reason )										// send_the_error
		{
			imsg("wd:--> {0}", reason);

			int code = clib.atoi(reason);
			if(code==0)
				throw new Exception("bad reason oops + reason");

			Web.any_header(w, "text/plain", reason, 0, false);
			Web.wh(w, "Date: {0}\r\n", stringextensions.ToHttpDate(DateTime.Now));
			w.body_send();

			return true;
		}

		public override bool tpl_cmd(WebSvc w, string s)
		{
			return false;
		}
		public override bool tpl_replace(WebSvc w, string s)
		{
			while(s.Contains("||tpl_module||"))
			{
				s = s.Replace("||tpl_module||", module_url);
			}
			WebSvc.template_output(w, s);
			return true;
		}
		public void log_stashed(string format, params object[] args)
		{
			DateTime d = DateTime.Now;
			string stamp = d.ToString("yyyy-MM-dd hh:mm:ss ");
			string buf = stamp + " " + string.Format(format, args) + "\r\n";
			byte[] bytes = buf.tobyte();

		lock(log_lock)
			{

			string s = stash_base+urls["photos"] + "/meta/stash.log";	//WARN HACK
			clib.createpath(s);
			FileStream fs = File.Open(s, FileMode.Append);
			fs.Write(bytes, 0, bytes.Length);
			fs.Close();
			fs.Dispose();
			}
		}
		#region IS / OS functions


		static void stash_dirs (string stash_path)
		{
			clib.create_path_if(stash_path + @"/data/");
			clib.create_path_if(stash_path + @"/meta/");
			clib.create_path_if(stash_path + @"/icon/");
			clib.create_path_if(stash_path + @"/dsz/");
		}
		public static void update_ui(string fname, string host, int port)
		{
			StreamReader sr = LordaRel.XP.XPL.ResourceReader(fname);
			string nn;
			while((nn = sr.ReadLine())!=null)
			{
				string pp;
				string ss = nn.Trim();

				if(ss.Length == 0 || ss.StartsWith("#")) 
				{	
					continue;
				}
				if(ss.EndsWith(@"*")) {
					OBLADOR.Log.imsg("Update many: " + ss); 
					continue;
				}
				if(ss == @"/charts/api" || ss == @"/photos/api") {
					OBLADOR.Log.imsg("Api listing: " + ss); 
					continue;
				}

				string file = clib.work("mida/web"+ss);
				if(File.Exists(file)) File.Delete(file);

				string path = "http://"+host+":"+port+ss+"?raw";
				string content = StashingClient.web_request(path, out pp);
				if(content.Length==0)
				{
					break;
				}
				OBLADOR.Log.imsg("TPL updated: " + ss);

				clib.createpath (file);
				FileStream fw = File.OpenWrite(file);
				fw.Write(content.tobyte(), 0, content.tobyte().Length);	//dont use AScii encoder more than this
				fw.Close();
				fw.Dispose();
			}
		}

		#endregion

		//SortStashing
		public class sortOnSize : IComparer<StashEntry>
		{
			public int Compare(StashEntry a, StashEntry b)
			{
				return (a.size>b.size)?1:(a.size<b.size)?-1:0;
			}
		}
		public class sortOnTimestamp : IComparer<StashEntry>
		{
			public int Compare(StashEntry a, StashEntry b)
			{
				return (a.time>b.time)?1:(a.time<b.time)?-1:0;
			}
		}
	}
}
