using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using FenneRo;
using FenneRo.Extensions;
using OBLADOR;
using TcpLib;

namespace LordaRel.CS
{
	/**
	 * One HTTP request on a connection of the TcpServer. The modules of modlist are asked in
	 * turn; the first that accepts the url runs it, and one that leaves it unanswered (e.g. a
	 * file it does not hold) passes it on to the next. What no module answers gets 404.
	*/
	public class WebSvc
	{
		public static WebModule[] modlist = new WebModule[0];
		public static string login = null;	// "user:password" that auth_got asks for; null lets everyone in

		public Connection chan;
		public Wmethod method;
		public string url = "";
		public NameValueCollection query = new NameValueCollection();
		public bool auth_got;
		public bool data_ok = true;
		public string ifmodified = "";
		public bool as_raw = false;		// template pages are sent as they are
		Dictionary<string,string> headers = new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
		WebModule module;
		internal StringBuilder body = new StringBuilder();
		internal bool body_counted;

		public WebSvc()
		{
		}

		// runs the requests of one connection, each on a WebSvc of its own
		public void accept(Connection c)
		{
			try {
				while(new WebSvc { chan = c }.request())
					;
			} finally {
				c.close();
			}
		}

		bool request()
		{
			string line = chan.readline();
			string[] rl = line == null ? new string[0] : line.Split(' ');
			if(rl.Length != 3)
				return false;
			Enum.TryParse(rl[0], out method);
			string h;
			while((h = chan.readline()) != null && h.Length > 0) {
				int i = h.IndexOf(':');
				if(i > 0)
					headers[h.Substring(0, i).Trim()] = h.Substring(i + 1).Trim();
			}
			if(h == null)
				return false;
			int q = rl[1].IndexOf('?');
			string path = Uri.UnescapeDataString(q < 0 ? rl[1] : rl[1].Substring(0, q));
			url = q < 0 ? path : path + rl[1].Substring(q);
			if(q >= 0)
				query = HttpUtility.ParseQueryString(rl[1].Substring(q + 1));
			ifmodified = head_get("If-Modified-Since");
			auth_got = login == null || head_get("Authorization") == "Basic " + Convert.ToBase64String(login.tobyte());
			bool keep = rl[2] == "HTTP/1.1" && head_get("Connection") != "close";
			bool body_read = false;
			chan.sent = 0;

			try {
				foreach(WebModule m in modlist) {
					if(!m.isforme(path, url))
						continue;
					module = (WebModule)m.Clone();
					keep &= module.do_headers(this);
					if(!body_read) {
						body_read = true;
						keep &= read_body();
					}
					if(chan.sent == 0)
						keep &= module.do_body(this);
					if(chan.sent > 0)
						break;
				}
			} catch(Exception ex) {
				WebModule.imsg("{0} {1}: {2}", method, url, ex);
				if(module != null)
					module.dropconnection(this);
				if(chan.sent == 0)
					Web.simple_error(this, ex.Message);
				return false;
			}
			if(!body_read)
				keep &= read_body();
			if(chan.sent == 0) {
				Web.any_header(this, "text/plain", "404 Not Found");
				Web.wp(this, "{0} not found\n", path);
				body_send();
			}
			return keep && !chan.ended;
		}

		// the body, by Content-Length or in chunks; given to the module while it has not answered
		bool read_body()
		{
			byte[] buf = new byte[65536];
			if(!head_get("Transfer-Encoding").Contains("chunked"))
				return data_ok = body_part(clib.atol(head_get("Content-Length")), buf);
			string l;
			while((l = chan.readline()) != null) {
				long n = Convert.ToInt64(l.Split(';')[0].Trim(), 16);
				if(n == 0) {
					while((l = chan.readline()) != null && l.Length > 0)
						;
					break;
				}
				if(!body_part(n, buf) || chan.readline() == null)
					break;
			}
			return data_ok = l != null;
		}

		bool body_part(long n, byte[] buf)
		{
			while(n > 0) {
				int got = chan.read(buf, 0, (int)Math.Min(n, buf.Length));
				if(got <= 0)
					return false;
				if(chan.sent == 0 && module != null)
					module.do_data(this, buf, got);
				n -= got;
			}
			return true;
		}

		public string head_get(string name)
		{
			string v;
			return headers.TryGetValue(name, out v) ? v : "";
		}

		public string param_get(string name)
		{
			return query.Get(name) ?? "";
		}

		// the request asks for JSON: a url ending in /api, or an Accept header
		public bool as_api()
		{
			return url.Split('?')[0].EndsWith("/api") || head_get("Accept").Contains("application/json");
		}

		public string loaded_modules()
		{
			return string.Join(" ", modlist.Select(m => m.myname()));
		}

		// ends the header and sends what Web.wp gathered
		public bool body_send()
		{
			byte[] b = body.ToString().tobyte();
			body.Clear();
			return chan.write((body_counted ? "Content-Length: " + b.Length + "\r\n" : "") + "\r\n") && chan.Write(b, 0, b.Length);
		}

		public static void template_output(WebSvc w, string s)
		{
			w.body.Append(s).Append('\n');
		}

		// false, with nothing sent, when there is no such file. Pages (.htm) are templates: each
		// line goes through the module's tpl_replace, unless as_raw.
		public bool send_file(string fname, string name, bool attached)
		{
			if(!File.Exists(fname))
				return false;
			SimpleStream f = new SimpleStream();
			string reason;
			if(!f.open(fname, true, false, out reason))
				return Web.simple_error(this, reason);
			try {
				string type = Mime.content_type(name);
				string date = f.lastmodified().ToHttpDate();
				if(ifmodified == date) {
					Web.any_header(this, type, "304 Not Modified", 0);
					return body_send();
				}
				bool tpl = !as_raw && name.ToLower().Contains(".htm");
				if(tpl)
					Web.any_header(this, type, "200 OK");
				else
					Web.any_header(this, type, "200 OK", (int)new FileInfo(fname).Length);
				Web.wh(this, "Last-Modified: {0}\r\nETag: {1}\r\n", date, f.etag());
				if(attached)
					Web.wh(this, "Content-Disposition: attachment; filename=\"{0}\"\r\n", name.fileonly());
				if(tpl) {
					foreach(string s in File.ReadLines(fname))
						if(!module.tpl_replace(this, s))
							template_output(this, s);
					return body_send();
				}
				chan.write("\r\n");
				byte[] buf = new byte[65536];
				int n;
				while((n = f.read(buf, 0, buf.Length)) > 0)
					if(!chan.Write(buf, 0, n))
						return false;
				return true;
			} finally {
				f.close();
			}
		}
	}
}
