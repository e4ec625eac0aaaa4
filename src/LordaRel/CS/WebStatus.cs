using System;
using System.Net.Sockets;
using FenneRo;
using LordaRel.XP;
using LordaRel.IOSLib;

namespace LordaRel.CS
{
	class WebStatus : WebModule
	{
		private string pathname;
		private string configname;
		private string urlbase = "/status";
		private string workdir = "/web";
		private static int request_count = 0;
		private static System.Collections.Generic.Dictionary<string, string> status = new System.Collections.Generic.Dictionary<string, string>();
		public static string data_root = "";

		public WebStatus()
		{
			workdir = data_root+workdir;
		}
		public override object Clone()
		{
			return new WebStatus();
		}
		#region Action Items
		public static void imsg(string format, params object[] args)												// IMSG
		{
			String buf = String.Format(format, args);
			clib.webmsg("{0}", buf);
		}
		public override bool do_headers(WebSvc w)
		{
			bool auth_error = false;

			if(!auth_error)
				show_status(w);
			return true;
		}
		public override bool do_body(WebSvc w)
		{
			return true;
		}
		public override string myname()
		{
			return "WebStatus";
		}
		public override bool isforme(string path, string url)													// ISFORME
		{
			imsg("isforme [{0}]", path);
			if(path.StartsWith("/status"))
				return true;

    	    return false;
		}
		public override void dropconnection(WebSvc w)
		{
		}
		#endregion
		private void show_start(WebSvc w)
		{
			request_count++;
			Web.any_header(w, "text/html", "200 OK");
			page_top(w);
			
			
			Web.wp(w, "{0}\n", "<div style=\"float:right;\"><input type=\"checkbox\" id=\"refresh\" >Auto Refresh</div>");
			Web.wp(w, "{0}\n", "App Status: "+clib.Product_Name()+"  [REQUEST="+request_count.ToString()+"] ");
			Web.wp(w, "{0}\n", "Loaded Web Modules: "+w.loaded_modules());

			Web.wp(w, "\n");
			Web.wp(w, "Status: \n");
			foreach(string kk in status.Keys)
			{
				Web.wp(w, " - {0} : {1}\n", kk, status[kk]);
			}
		}
		private void show_end(WebSvc w)
		{
			w.body_send();
			w.chan.EndConnection();
		}
		public static void log_status(string item, string value)
		{
			if(status.ContainsKey(item))
				status[item] = value;
			else
				status.Add(item,value);
		}
		public void page_top(WebSvc w)
		{
			Web.wp(w, "{0}\n", "<html>");
			Web.wp(w, "{0}\n", "<head>");
			Web.wp(w, "{0}\n", "<style>");
			Web.wp(w, "{0}\n", all_styles());
			Web.wp(w, "{0}\n", "</style>");
			Web.wp(w, "{0}\n", "<script>");
			Web.wp(w, "{0}\n", all_script());
			Web.wp(w, "{0}\n", "</script>");
			Web.wp(w, "{0}\n", "</head>");
			Web.wp(w, "{0}\n", "<body onload=\"loaded();\"> <pre>");
			
		}
		public void page_bottom(WebSvc w)
		{
			Web.wp(w, "{0}\n", "</pre></body>");
			Web.wp(w, "{0}\n", "</html>");
		}
		private string all_styles()
		{
			return "\n\t\t\t";
		}
		private string all_script()
		{
			return @"
function dge(name){ 
	return document.getElementById(name);
}
function dgt(e,p){
	return p.getElementsByTagName(e);
}
function reload(){ 
	window.location.reload(true);
}
setInterval(function(){
	if(dge('refresh').checked==true) 
		reload();
}, 1000);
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

function loaded()
{
}
			";
		}
		private void show_status(WebSvc w)
		{
			show_start(w);

			Web.wp(w, "{0}", BugHunt.show_record());

			var os = ChartOutlines.lookup2.chart_outlines;
				foreach(outline_specs s in os)
				{
					Web.wp(w, "OUTLINES: {0} lat={1}|{2} lon={3}|{4} \n", s.name, s.region.lat_max, s.region.lat_min, s.region.lon_min, s.region.lon_max);
				}
			var tree = ChartLookup.Tree;
				if(tree!=null)
				foreach(outline_specs s in tree)
				{
					Web.wp(w, "TREE: {0} scale={1} prop={2} \n", s.name, s.scale, s.world_prop);
				}

			foreach(Chart c in Charting.displayed_charts)
			{
				Web.wp(w, "Displayed: {0}\n", c.chart_name);
			}

			Web.wp(w, "Log: {0}\n", clib.tail(clib.imsg_fname(),2000));

			show_end(w);
		}
	}
}
