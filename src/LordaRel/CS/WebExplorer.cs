/*
 * Serves an HTML directory browser under /explorer for files below a static data root, and sends a
 * file directly when the request names one. do_headers routes matching URLs to list_files.
 * list_files either streams the file through send_file or writes page_top, a table built by
 * list_folder and page_bottom, then ends the connection. list_folder recurses into folders named
 * by the open query value, indenting each level, and orders files by the sort query value. The
 * data root, device id and request counter are static, so register affects every instance and the
 * counter spans all requests.
 */
using System;
using System.IO;
using System.Collections.Generic;
using FenneRo;
using FenneRo.Extensions;
using OBLADOR;
using System.Diagnostics;

namespace LordaRel.CS
{
	/**
	 * This Web Service serves a regular HTTP/Http directory listing of the device.
	 * 
	*/
	class WebExplorer : WebModule
	{
		string pathname;
		string configname; // path after app root, with system prefixes.
		string urlbase = "/explorer"; // can't be a property. need in C-derived-classes

		/// <summary>
		/// Incremented on each do_headers call on any instance and shown on the WEB line of each
		/// listing page.
		/// </summary>
		static int request_count = 0;
		static Dictionary<string,string> status = new Dictionary<string,string>();

		public WebExplorer()
		{
		}
		
		public override object Clone()
		{
			object ret = new WebExplorer();
			return ret;
		}
		
		/// <summary>
		/// Formats first, then passes the result as the single argument of "{0}", so braces inside
		/// the formatted text are not parsed a second time.
		/// </summary>
		public static new void imsg(string format, params object[] args)
		{
			string ss = String.Format(format, args);
			clib.webmsg("{0}", ss);
		}
		
		/// <summary>
		/// Counts the request and, for URLs under urlbase, produces the whole response inside
		/// list_files; it returns true whether or not the listing ran.
		/// </summary>
		public override bool do_headers(WebSvc w)
		{
			bool ret=false;
			request_count++;
			
			if(w.url.StartsWith(urlbase))
			{
				ret = list_files(w);
			}
			
			return true;
		}
		
		/// <summary>
		/// Nothing is written here, because list_files already sends the body and ends the
		/// connection during do_headers.
		/// </summary>
		public override bool do_body(WebSvc w)
		{
			bool ret=true;
			return ret;
		}

		public override string myname()
		{
			string ret="WebExplorer";
			return ret;
		}
		
		/// <summary>
		/// Matches on the full url rather than path, so any URL beginning with /explorer is
		/// claimed, including /explorerX.
		/// </summary>
		public override bool isforme(string path, string url)
		{
			imsg("isforme [{0}]", path);
			if(url.StartsWith(urlbase))
				return true;
			
			return false;
		}
		
		
		public override void dropconnection(WebSvc w)
		{
		}



		static string utf8_leftarrow = "◀";
		static string utf8_rightarrow = "▶";
		static string utf8_downarrow = "▼";
		static string utf8_compass = "✧";

		public static string data_root="";
		public static string device_id = "unknown";

		/// <summary>
		/// Sets the static root that is prefixed to every request path and the id printed on the
		/// DEV line; both are read on each request, so this should run before the first listing.
		/// </summary>
		public static void register(string path, string id)
		{
			data_root = path;
			device_id = id;
		}

		/// <summary>
		/// Writes the document head with inline CSS and script; the body's onload calls loaded()
		/// from that script, and the pre opened here is closed by page_bottom.
		/// </summary>
		public void page_top(WebSvc w)
		{
			Web.wp(w, "{0}\n", "<html>");
			Web.wp(w, "{0}\n", "<head>");
			Web.wp(w, "{0}\n", "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\" />");
			Web.wp(w, "{0}\n", "<style>");
			Web.wp(w, "{0}\n", all_styles());
			Web.wp(w, "{0}\n", "</style>");
			Web.wp(w, "{0}\n", "<script>");
			Web.wp(w, "{0}\n", all_script() );
			Web.wp(w, "{0}\n", "</script>");
			Web.wp(w, "{0}\n", "</head>");
			Web.wp(w, "{0}\n", "<body onload=\"loaded();\"> <pre>");
		}
		
		public void page_bottom(WebSvc w)
		{
			Web.wp(w, "{0}\n", "</pre></body>");
			Web.wp(w, "{0}\n", "</html>");
		}
		
		/// <summary>
		/// Example: "/explorer/logs/a.txt?sort=size" gives upath "/logs/a.txt" and fpath
		/// data_root+"/logs/a.txt". An existing file is sent as an attachment; otherwise the path
		/// is listed as a folder. Returns false for a URL containing ".." or a failed file send.
		/// </summary>
		public bool list_files(WebSvc w)
		{
			// Precautionary.
			if(w.url.Contains(".."))
				return false;
			
			string upath;
			
			upath = w.url.Substring(urlbase.Length);
			if(upath.Contains("?"))
				upath = upath.Substring(0,upath.IndexOf("?"));
			
			string fpath;
			
			// now upath has a relative path to the web root.
			
			// get the ensuing path from the request...
			fpath = data_root + upath;
			
			if(File.Exists(fpath)) {
				return send_file(w,fpath,true);
			}
			
			// Folder paths need a trailing slash, because list_folder appends entry names straight
			// onto the path for links and recursion.
			if(!upath.EndsWith("/"))
				upath+="/";
			

			Web.any_header(w, "text/html", "200 OK");
			Web.wh(w, "Pragma: {0}\r\n", "no-cache" );
			
			page_top  (w);

			Web.wp(w, "{0}\n", "DEV: "+device_id+CSApp.WebExplorer_nodes(upath));
			Web.wp(w, "{0}\n", "APP: "+clib.Product_Name());
			Web.wp(w, "{0}\n", "WEB: "+w.loaded_modules()+"  [#"+request_count.ToString()+"] ");
			Web.wp(w, "\n");

			// START THE FILE LIST
			
			Web.wp(w, "<table id=\"the_list\">\n");
			
			Web.wp(w, @"<tr><td style=""font-size:22px"" colspan=""3""><a class=""link"" href=""#"" tabindex=""-1"" onclick=""navigate_top();"">"+utf8_compass+@"</a> <input type=""text"" id=""find"" class=""find_input"" autocomplete=""off"" onkeyup=""search_keyup(event)""></td></tr>");
			Web.wp(w, @"<tr><td class=""pad_right pad_left""><a href=""?sort=name"" class=""link"">Name</a></td><td class=""pad_right""><a href=""?sort=size"" class=""link"">Size</a></td><td class=""pad_right""><a href=""?sort=date"" class=""link"">Date</a></td></tr>" );

			// An exception from listing, such as a missing folder, becomes a table row, so the
			// page still completes and the connection still ends.
			try
			{
				list_folder (w,upath,1);
			} catch(Exception ex){
				Web.wp(w, "<tr><td colspan=\"3\"><pre>EXCEPTION<br>{0}</pre></td></tr>", ex.ToString());
			}
				
			Web.wp(w, "</table>\n");
			
			page_bottom(w);

			w.body_send();

			w.chan.EndConnection();

			return true;
			
		}
		
		/// <summary>
		/// Writes table rows for the folder at data_root+path. Level 1 is the top folder, and each
		/// opened subfolder is listed inline right after its own row at level+1.
		/// </summary>
		void list_folder(WebSvc w, string path, int level)
		{
			DirectoryInfo d = new DirectoryInfo(data_root + path);

			Log.imsg("List step 0");

			// EnumerateFiles sometimes fails... as if there is a timeout.
			var fff = d.EnumerateFiles();
			Stopwatch sw = new Stopwatch();
			sw.Restart();

			int file_cnt = 0;
			// This pass only counts files, logs progress every 1000 files and logs the elapsed
			// seconds; the rows below come from GetFiles.
			foreach (var f in fff)
			{
				file_cnt++;
				if(file_cnt%1000==0)
				{
					Log.imsg("FILES build:{0}", file_cnt);
				}
			}
			Log.imsg("FILES TOTAL:{0} duration={1}", file_cnt, sw.ElapsedMilliseconds/1000.0f);



			Log.imsg("List step 1");
			sw.Restart();
			FileInfo[] files = d.GetFiles();

			Log.imsg("FILES TOTAL:{0} duration={1}", files.Length, sw.ElapsedMilliseconds/1000.0f);
			Log.imsg("List step 2 (found {0} files)", files.Length);

			sw.Restart();
			DirectoryInfo[] dirs = d.GetDirectories();
			Log.imsg("DIRS TOTAL:{0} duration={1}", dirs.Length, sw.ElapsedMilliseconds/1000.0f);

			Log.imsg("List step 3 (found {0} dirs)", dirs.Length);

			// Only the top level shows the summary row: total size and file count of this folder,
			// plus a parent link unless path is the root "/".
			if(level==1)
			{
				long tot_files=0;
				long tot_size=0;
				foreach(FileInfo f in files)
				{
					tot_files++;
					tot_size+=f.Length;
				}
				string tots = "";
				if(tot_files>0)
					tots = String.Format("{1} ({0} files) ", tot_files, VeltaZa.veltaza.int_pretty(tot_size));

				if(path!="/") {
					Web.wp(w, @"<tr class=""rr""><td class=""tri""><a href=""{1}"" class=""link"" tabindex=""-1""><span class=""tri"">{0}</span> ..</a></td> <td>{2}</td> <td>&nbsp</td><td>&nbsp</td></tr>"+"\n", utf8_leftarrow,
					       urlbase+path.pathonly().pathonly(), tots );
				} else if(tots.Length>0)
					Web.wp(w, @"<tr class=""rr""><td>&nbsp;</td> <td>{0}</td><td>&nbsp</td></tr>"+"\n", tots );
			}

			// Left padding grows by 15px per level: level 1 gives 0px and level 3 gives 30px.
			string indent = String.Format("padding-left:{0}px;", (level-1)*15);

			Log.imsg("List step 4");


			foreach(DirectoryInfo di in dirs)
			{
				string arrow = utf8_rightarrow;
				// The arrow link reopens the page with this folder in open; when the folder is
				// already open, it points at the parent path instead, which collapses it.
				string hrefi = urlbase+"?open="+path+di.Name;
				string open = w.query.Get("open");
				
				// This is a substring test on the whole open value, at any depth. A folder named
				// "log" counts as open when open is "/logs".
				bool isisopen = open!=null && open.Contains(di.Name);
				if(isisopen) {
					arrow = utf8_downarrow;
					hrefi = urlbase+"?open="+path;
				}

				// The name link targets urlbase+path+name, which list_files will either send as a
				// file or list as a folder.
				Web.wp(w, @"<tr class=""rr""><td style="""+indent+@"""><a href=""{3}"" class=""link"" tabindex=""-1""><span class=""tri"">"+arrow+@"</span></a> <a href=""{0}"" class=""link"">{1}</a></td> <td>&nbsp;</td> <td>{2}</td><td>&nbsp</td></tr>"+"\n",
				       urlbase+path+di.Name,
				       di.Name,
				       di.CreationTime,
				       hrefi
				       );
				if(isisopen)
					list_folder(w, path+di.Name+"/",level+1);
			}

			Log.imsg("List step 5");

			List<FileInfo> files_list = new List<FileInfo>();
			foreach(FileInfo f in files)
				files_list.Add(f);

			Log.imsg("List step 6");

			// Size and date sort descending (largest or newest first) and name sorts ascending;
			// any other or missing sort value keeps the order GetFiles returned.
			if(w.param_get("sort")=="size"){
				files_list.Sort(delegate(FileInfo p1, FileInfo p2){ return p2.Length.CompareTo(p1.Length);});
			}
			else if(w.param_get("sort")=="date"){
				files_list.Sort(delegate(FileInfo p1, FileInfo p2){ return p2.CreationTime.CompareTo(p1.CreationTime);});
			}
			else if(w.param_get("sort")=="name"){
				files_list.Sort(delegate(FileInfo p1, FileInfo p2){ return p1.Name.CompareTo(p2.Name);});
			}


			Log.imsg("List step 7");

			foreach (var thefile in files_list)
			{
				Web.wp(w, @"<tr class=""rr""><td style="""+indent+@"""><span class=""tri"" tabindex=""-1"" style=""color:white;"">"+utf8_rightarrow+@"</span> <a href=""{0}"" class=""link"">{1}</a></td> <td style=""padding-left:5px;"">{2}</td> <td>{3} </td>"+"\n",
				       urlbase+path+thefile.Name,
				       thefile.Name,
				       VeltaZa.veltaza.int_pretty(thefile.Length),
				       thefile.CreationTime
				       );

				Web.wp(w,
				       @"<td>&nbsp;&nbsp;&nbsp; <a href=""#"">delete</a> | <a href=""#"">backup</a> </td>"+"\n");

				Web.wp(w, "</tr>\n");
			}

			Log.imsg("List step 8");
		}

		/// <summary>
		/// CSS for the classes used by the rows and the script; search_keyup toggles hidden to
		/// filter rows.
		/// </summary>
		string all_styles()
		{
			string s = @"
.tri{
	color:gray;font-size:10px;
}	
.link{
	text-decoration:none;color:black;
}			
.link:hover{
	color:blue;
}
.hidden{
	display:none;
}	
.find_input{
	width:200px;font-weight:bold;font-size:14px;
}
.pad_right{
	padding-right:40px;
}		
.pad_left{
	padding-left:20px;
}		
			";
			return s;
		}

		/// <summary>
		/// Typing in the find box hides rr rows whose HTML lacks the text, and Enter goes to the
		/// pathname of the second link in the first matching row. Meta or Ctrl with Up moves one
		/// path segment up, and Shift+Meta+Up goes to /explorer.
		/// </summary>
		string all_script()
		{
			string s = @"
function dge(name){ 
	return document.getElementById(name);
}
function dgt(e,p){
	return p.getElementsByTagName(e);
}
function reload(){ 
	window.location.reload(true);
}
//setInterval(function(){
//	if(dge('refresh').checked==true) 
//		reload();
//}, 1000);
var CLASSNAME = 'className';
function class_remove(o,name){
	if(o[CLASSNAME]==undefined) debugger;
	o[CLASSNAME] = o[CLASSNAME].replace(' '+name,'').replace(name,'');
}
function class_add(o,name){
	var val = o[CLASSNAME];
	if (val.indexOf(name) == -1)
		o[CLASSNAME] += (val?' ':'')+name;
}
function class_contains(o,name){
	return (o[CLASSNAME].indexOf(name) != -1);
}
function ancestor_by_class(o, txt)
{
    while (o && (o.className!=undefined || o.className) && !class_contains(o,txt)) o = o.parentNode;
    return o && o.className? o : null;
}
function ancestor_by_tag(o, txt)
{
    while (o && o.tagName && o.tagName.toLowerCase()!=txt) o = o.parentNode;
    return o && o.tagName ? o : null;
}

function search_keyup(e)
{
	var txt = dge('find').value.toLowerCase();
	var els = dgt('tr',dge('the_list'));

	var action_first = false;
	if(e.keyCode==vkEnter) {
		action_first = true;
	}
	for(var i=0;i<els.length;i++){
		el=els[i];
		if(el.tagName==undefined || el.tagName.toLowerCase()!='tr') continue;
		if(!class_contains(el,'rr')) continue;
		var txt2 = el.innerHTML.toLowerCase();
		if(txt2.indexOf(txt)!=-1){
			class_remove(el,'hidden');
			if(action_first){
				var my_link = dgt('a',el);
				window.location = my_link[1].pathname;
				action_first = false;
			}
		} else {
			class_add(el,'hidden');
		}
	}
}
function loaded()
{
	document.onkeyup=global_keyup;
	document.onkeydown=global_keydown;
	dge('find').focus();
}
var vkLeft=17,vkUp=38,vkEnter=13,vkA=97,vkTab=9; // 'e'.charCodeAt(0)
function global_keyup(e)
{
	switch(e.keyCode){
	case vkUp:
	case vkLeft:
		if(e.metaKey || e.ctrlKey) {
			var txt = window.location.pathname;
			var loc = txt.substring(0,txt.lastIndexOf('/'));
			window.location = loc;
			break;
		}
		break;
	}
}
function global_keydown(e)
{
	switch(e.keyCode){
	case vkUp:
		if(e.shiftKey && e.metaKey) {
			navigate_top();
			break;
		}
		if(e.metaKey) {
			var txt = window.location.pathname;
			var loc = txt.substring(0,txt.lastIndexOf('/'));
			window.location = loc;
			break;
		}
		break;
	}
}
function navigate_top()
{
	window.location = '/explorer';
}

			";
			return s;
		}


		
		/// <summary>
		/// Opens the file and delegates to the stream overload with the body, then closes the
		/// stream. An open failure gets a raw 412 response whose body is the open error message.
		/// </summary>
		bool send_file(WebSvc w, string fname, bool attached)
		{
			string resp_message;
			
			SimpleStream f = new SimpleStream();
			bool opened = f.open(fname,true,false,out resp_message);
			
			if(!opened) {
				w.chan.write(string.Format("HTTP/1.1 412 ERROR OPENING FILE\r\nContent-Length: {0}\r\n\r\n",resp_message.Length));
				w.chan.write(resp_message);
				return false;
			}
			
			bool ret = send_file(w,f,fname,attached,true);
			f.close();
			return ret;
		}
		
		/// <summary>
		/// There are three outcomes. With andbody false, only headers are sent. An If-Modified
		/// value equal to the file's HTTP date gets 304. Otherwise the headers, an optional
		/// attachment name and a chunked body follow.
		/// </summary>
		bool send_file(WebSvc w, SimpleStream ss, string fname, bool attached, bool andbody)
		{
			string resp_message;
			if(ss==null || !ss.isopen) {
				resp_message = "File not found "+fname;
				w.chan.write(string.Format("HTTP/1.1 500 FILE NOT FOUND\r\nContent-Length: {0}\r\n\r\n",resp_message.Length));
				w.chan.write(resp_message);
				return false;
			}
			
			if(!andbody) { // the header form.
				Web.any_header(w, Mime.content_type(fname), "200 Ok", 0, false);
				
				send_file_headers(w,ss);
				
				w.body_send();
				return true;
			}

			// Parse the If-Modified just one time, for the request.
			
			if(w.ifmodified==ss.lastmodified().ToHttpDate()){
				// This is an exact string match against the file's last-modified HTTP date; any
				// other value, including a later date, falls through to a full send.
				Web.any_header(w, Mime.content_type(fname), "304 Not modified",0, false);
				w.body_send();
				return true;
			}
			
			// HTTP/1.1 StatusLine = HTTP-Version SP Status-Code SP Reason-Phrase CRLF
			
			Web.any_header(w, Mime.content_type(fname), "200 Ok",-1);
			
			send_file_headers(w,ss);
			
			
			if(attached)	w.chan.write(String.Format("Content-Disposition: attachment; filename=\"{0}\"\r\n",fname.fileonly()));
			// The blank line ends the header block, so Content-Disposition has to be written
			// before it.
			w.chan.write("\r\n");
			
			// Send Chunks of 10000.
			while(true){
				// Each chunk is its length in hex, CRLF, the bytes, then CRLF; a full 10000-byte
				// read goes out as "2710\r\n" plus data. The loop stops at end of stream or on a
				// failed write, and last_read is refreshed after every chunk.
				int send_size=10000;
				byte[] buff=new byte[send_size];
				int ss_read = ss.read(buff,0,send_size);
				
				if(ss_read<=0) break;
				
				w.chan.write(String.Format("{0:x}\r\n",ss_read));
				if(!w.chan.Write(buff,0,ss_read))
					break;
				if(!w.chan.write("\r\n"))
					break;
				
				w.chan.last_read = DateTime.Now;
			}
			// end with a blank chunk. (Chrome doesn't need this, but Safari does)
			w.chan.write("0\r\n\r\n");
			return true;
		}
		
		/// <summary>
		/// The Date header carries the file's last-modified time, the same as Last-Modified, not
		/// the time of the response.
		/// </summary>
		bool send_file_headers(WebSvc w, SimpleStream ss)
		{
			w.chan.write(String.Format("Date: {0}\r\n",ss.lastmodified().ToHttpDate()));
			w.chan.write(String.Format("ETag: {0}\r\n",ss.etag()));
			w.chan.write(String.Format("Last-Modified: {0}\r\n",ss.lastmodified().ToHttpDate()));
			return true;
		}
		
		
	}
}
