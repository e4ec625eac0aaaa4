/*
 * Talks to HTTP endpoints and to a local stash folder tree. The static StashingClient methods
 * fetch or upload raw bodies and turn network failures into logged messages or an error string
 * instead of exceptions. StashFiles joins a base folder and a module path into per-module data and
 * icon folders, and describes the files it finds as StashEntry records.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using FenneRo.Extensions;
using Newtonsoft.Json;
using OBLADOR;

namespace LordaRel.CS
{
	public class StashingClient
	{
		public StashingClient() {
		}

		public static string web_request(string url, out string reason) {
			throw new Exception("not implemented");
		}
		
		/// <summary>
		/// Sends a GET with Accept set to JSON and returns the whole body as text. On any failure,
		/// the exception text prefixed with "ERROR: " is returned as the body while reason stays
		/// "no warning", so callers can only spot failure by that prefix.
		/// </summary>
		public static string api_request(string url, out string reason)
		{
			reason = "no warning";
			
			try {
				
				HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create (url);
				request.Accept = "application/json";
		        WebResponse response = request.GetResponse ();
		        
		        StreamReader reader = new StreamReader (response.GetResponseStream ());
				string s = reader.ReadToEnd ();
		        response.Close ();
				
				return s;
				
			} catch (Exception x) {
				return "ERROR: "+x.ToString();
			}
			
		}
		
	   public static string put_request(string url, byte[] body, out string reason)
        {
			return put_request(url, body, null, out reason);
		}
		
	   /// <summary>
	   /// Null hdrs sends the PUT with WebClient defaults. Upload failures are logged rather than
	   /// thrown, and the method returns an empty string and leaves reason empty whether or not the
	   /// upload worked.
	   /// </summary>
	   public static string put_request(string url, byte[] body, Dictionary<string,string> hdrs, out string reason)
        {
			reason = "";
			try {
	            using (WebClient client = new WebClient ()) {
           			if (hdrs != null) {
						foreach(var key in hdrs.Keys) {
							client.Headers.Add(key, hdrs[key]);
						}
					}
		            client.UploadData (url, "PUT", body);
		        }
			} catch (Exception x) {
				Log.imsg("upload error: "+x.ToString());
			}
			return "";
	    }


	   public static byte[] get_request(string url, out string reason)
        {
			byte[] retVal = new byte[0];
			reason = "";
			
			try {
	            using (WebClient client = new WebClient ()) {
		            retVal = client.DownloadData (url);
		        }
			} catch (Exception x) {
				Log.imsg("download error: "+x.ToString());
			}
			
			return retVal;

	   }

	   /// <summary>
	   /// Works like the other overload, but after the download it copies each response header
	   /// whose name starts with X-Stash into extras. A key already in extras makes Add throw; the
	   /// catch logs this, and the bytes already stored in retVal are still returned.
	   /// </summary>
	   public static byte[] get_request(string url, out string reason, Dictionary<string,string> extras)
        {
			byte[] retVal = new byte[0];
			reason = "";
			
			try {
	            using (WebClient client = new WebClient ()) {
		            retVal = client.DownloadData (url);
           			foreach(var key in client.ResponseHeaders.Keys) {
						string k = key as string;
						if (!k.StartsWith("X-Stash")) {
							continue;
						}
						CSApp.imsg ("CUSTOM HEADER:{0}={1}",k,client.ResponseHeaders[k]);
						extras.Add(k, client.ResponseHeaders[k]);
					}
		        }
			} catch (Exception x) {
				Log.imsg("download error: "+x.ToString());
			}
			
			return retVal;
		}

	}
	
	[Serializable]
    public class StashEntry
    {
		
		public StashEntry(string res_url, string name, long size, long time) {
			this.res_url = res_url;
			this.name = name;
			this.size = size;
			this.time = time;
		}
		
		public string name;
		public string res_url;
		public long size;
		public long time;
		
    }

    [Serializable]
    public class stash_env
    {
        public int total;
        public int offset;
        public List<StashEntry> entries;

		public stash_env() : base()
		{
		}
		
    }
	
	[Serializable]
    public class TagsEntry
    {
		
		public TagsEntry(string name, string tags) {
			this.name = name;
			this.tags = tags;
		}
		
		public string name;
		public string tags;
		
    }

    [Serializable]
    public class tags_env
    {
		public tags_env() : base()
		{
			// Unlike stash_env, whose entries stays null until assigned, this starts with an empty
			// list.
			entries = new List<TagsEntry>();
		}
        public int ver;
        public int timestamp;
        public List<TagsEntry> entries;
    }
	

	public class StashFiles
	{
		private string _stash_base;
		private string _module_url;

		public StashFiles(string stash_base, string module_url) {
			_stash_base = stash_base;
			_module_url = module_url;
		}
		
		public string stash_base {
			get { return _stash_base; }
		}
		
		public string module_url {
			get { return _module_url; }
		}
		
		/// <summary>
		/// Lists the files, not subfolders, directly inside stash_base+api_path+"/data", joined as
		/// plain strings, so the separators must come from the arguments. With stash_base "/s" and
		/// api_path "/m", a.png is read from /s/m/data/a.png and gets res_url /m/a.png, without the
		/// data segment. A missing folder makes GetFiles throw.
		/// </summary>
		public List<StashEntry> list_any(string api_path) {
			
			List<StashEntry> retVal = new List<StashEntry>();
			
			var di = new DirectoryInfo(stash_base+api_path+"/data");
			var fs = di.GetFiles();
			for(int ii=0; ii < fs.Length; ii++) {
				string name = fs[ii].Name;
				string lower = name.ToLower();
				string url = api_path+"/"+fs[ii].Name;
				
				retVal.Add(new StashEntry(url, fs[ii].Name, fs[ii].Length, fs[ii].LastWriteTimeUtc.to_unix_date()));
			}
			
			return retVal;
		}
		
		/// <summary>
		/// Removes the files in the module's data folder and then in its icon folder, leaving
		/// subfolders in place; if the data folder is missing, GetFiles throws before the icon
		/// folder is touched.
		/// </summary>
		public void deleteall() {
			var di = new DirectoryInfo(stash_base+module_url+"/data");
			var fs = di.GetFiles();
			for(int ii=0; ii < fs.Length; ii++) {
				Log.imsg("deleting "+module_url+"/data/"+fs[ii].Name);
				File.Delete(fs[ii].FullName);
			}
			di = new DirectoryInfo(stash_base+module_url+"/icon");
			fs = di.GetFiles();
			for(int ii=0; ii < fs.Length; ii++) {
				Log.imsg("deleting "+module_url+"/icon/"+fs[ii].Name);
				File.Delete(fs[ii].FullName);
			}
			
		}

		/// <summary>
		/// res_path is used exactly as given and is not joined to stash_base.
		/// </summary>
		public bool Exists(string res_path) {
			bool retVal = File.Exists (res_path);

			return retVal;
		}

		public void Delete(string res_path) {
			File.Delete (res_path);
		}

		public void Eradicate(string res_path) {
			if (File.Exists (res_path)) {
				File.Delete(res_path);
			}
		}

	}
}
