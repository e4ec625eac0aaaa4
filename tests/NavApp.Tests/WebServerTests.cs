using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FenneRo;
using LordaRel.CS;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xunit;

namespace NavApp.Tests
{
	// The web server on port 7777 as the program starts it, asked over HTTP.
	[Collection ("app")]
	public class WebServerTests
	{
		static HttpClient http;
		static string data, site;

		public WebServerTests (RunningApp app)
		{
			data = RunningApp.data;
			site = LordaRel.CS.WebWorkshop.data_root + "/mida/web";
			http = http ?? new HttpClient { BaseAddress = new Uri ("http://127.0.0.1:" + Server.port) };
		}

		static HttpResponseMessage get (string url, string header = null, string value = null)
		{
			var rq = new HttpRequestMessage (HttpMethod.Get, url);
			if (header != null)
				rq.Headers.TryAddWithoutValidation (header, value);
			return http.Send (rq);
		}

		static string text (HttpResponseMessage r)
		{
			return r.Content.ReadAsStringAsync ().Result;
		}

		// the answer to a request sent as it stands (HttpClient would tidy the ".."), or to a PUT of
		// body cut short of 100 bytes
		static string raw (string url, string body = null)
		{
			using (var c = new TcpClient ("127.0.0.1", Server.port)) {
				var s = c.GetStream ();
				byte[] rq = Encoding.ASCII.GetBytes ((body == null ? "GET " : "PUT ") + url + " HTTP/1.1\r\nHost: x\r\n" + (body == null ? "" : "Content-Length: 100\r\n") + "\r\n" + body);
				s.Write (rq, 0, rq.Length);
				c.Client.Shutdown (SocketShutdown.Send);
				return new StreamReader (s).ReadToEnd ();
			}
		}

		[Fact]
		public void explorer_lists_a_folder_and_sends_a_file_once ()
		{
			Directory.CreateDirectory (data + "/Documents/notes");
			File.WriteAllText (data + "/Documents/notes/leg 1.txt", "Auckland to Opua");

			string page = text (get ("/explorer/Documents/notes/?sort=size"));
			Assert.Contains ("APP: " + clib.Product_Name (), page);
			Assert.Contains ("href=\"/explorer/Documents/notes/leg 1.txt\"", page);

			var r = get ("/explorer/Documents/notes/leg%201.txt");
			Assert.Equal (HttpStatusCode.OK, r.StatusCode);
			Assert.Equal ("Auckland to Opua", text (r));
			Assert.Equal ("leg 1.txt", r.Content.Headers.ContentDisposition.FileName.Trim ('"'));
			string date = string.Join ("", r.Content.Headers.GetValues ("Last-Modified"));
			Assert.Equal (HttpStatusCode.NotModified, get ("/explorer/Documents/notes/leg%201.txt", "If-Modified-Since", date).StatusCode);
		}

		// The Name column's link lists a folder's files by name
		[Fact]
		public void explorer_sorts_files_by_name ()
		{
			string[] names = { "leg 3.txt", "leg 5.txt", "leg 1.txt", "leg 4.txt", "leg 2.txt" };
			Directory.CreateDirectory (data + "/Documents/legs");
			foreach (string name in names)
				File.WriteAllText (data + "/Documents/legs/" + name, name);

			string page = text (get ("/explorer/Documents/legs/?sort=name"));
			Array.Sort (names);
			for (int i = 1; i < names.Length; i++)
				Assert.True (page.IndexOf (">" + names [i - 1] + "</a>") < page.IndexOf (">" + names [i] + "</a>"));
		}

		[Fact]
		public void status_shows_the_status_values_and_the_log_tail ()
		{
			WebStatus.log_status ("FPS", "59.8");
			clib.imsg ("chart pass done {0}", 42);

			string page = text (get ("/status"));
			Assert.Contains (" - FPS : 59.8", page);
			Assert.Contains ("Loaded Web Modules: WebStash WebExplorer WebStatus WebWorkshop WebStatic", page);
			Assert.Contains ("chart pass done 42", page);
		}

		[Fact]
		public void stash_stores_a_put_lists_it_and_makes_its_thumbnail ()
		{
			byte[] png;
			using (var bmp = new SKBitmap (300, 200)) {
				bmp.Erase (SKColors.Teal);
				png = bmp.Encode (SKEncodedImageFormat.Png, 100).ToArray ();
			}
			var put = new HttpRequestMessage (HttpMethod.Put, "/photos/bay.png") { Content = new ByteArrayContent (png) };
			put.Headers.Add ("XTimestamp", "1466000000");
			Assert.Equal (HttpStatusCode.OK, http.Send (put).StatusCode);

			var list = JArray.Parse (text (get ("/photos/api")));
			Assert.Single (list);
			Assert.Equal ("/photos/bay.png", (string)list [0] ["res_url"]);
			Assert.Equal (png.Length, (long)list [0] ["size"]);
			Assert.Equal (1466000000L, (long)list [0] ["time"]);
			Assert.Equal (png, get ("/photos/bay.png").Content.ReadAsByteArrayAsync ().Result);
			using (var icon = SKBitmap.Decode (get ("/photos/bay.png/icon").Content.ReadAsByteArrayAsync ().Result)) {
				Assert.Equal (120, icon.Width);
				Assert.Equal (120, icon.Height);
			}
			Assert.Contains ("bay.png added", text (get ("/stash/photos/meta/stash.log")));
			Assert.Contains ("fetch('/photos/api')", text (get ("/photos/")));
			Assert.Contains ("'/photos/' + encodeURIComponent(f.name)", text (get ("/photos/upload")));
		}

		// A PUT cut short of its Content-Length is answered 500 and not stored
		[Fact]
		public void a_cut_short_put_is_not_listed ()
		{
			Assert.StartsWith ("HTTP/1.1 500", raw ("/default/short.txt", "ten bytes."));
			Assert.DoesNotContain ("short.txt", text (get ("/default/api")));
		}

		[Fact]
		public void site_files_come_from_the_workshop_folder_then_the_bundle ()
		{
			Assert.StartsWith (data + "/Documents/.config/", site);	// ApplicationData, inside the app container
			Directory.CreateDirectory (site + "/guide");
			File.WriteAllText (site + "/guide/index.htm", "<h1>Passage guide</h1>");

			Assert.Equal ("<h1>Passage guide</h1>\n", text (get ("/guide/")));
			var ico = get ("/oak_nut.ico");
			Assert.Equal (HttpStatusCode.OK, ico.StatusCode);
			Assert.Equal (1150, ico.Content.ReadAsByteArrayAsync ().Result.Length);
			Assert.Equal (HttpStatusCode.NotFound, get ("/nowhere.htm").StatusCode);
		}

		[Fact]
		public void paths_that_climb_out_are_refused ()
		{
			foreach (string url in new string[] { "/../../../etc/passwd", "/explorer/../../../../etc/passwd", "/default/../../etc/passwd" }) {
				string answer = raw (url);
				Assert.StartsWith ("HTTP/1.1 403", answer);
				Assert.DoesNotContain ("root:", answer);
			}
		}

		[Fact]
		public void wrong_credentials_get_401 ()
		{
			WebSvc.login = "skipper:ketch";
			try {
				var r = get ("/default/api", "Authorization", "Basic " + Convert.ToBase64String (Encoding.UTF8.GetBytes ("skipper:sloop")));
				Assert.Equal (HttpStatusCode.Unauthorized, r.StatusCode);
				Assert.Equal ("Basic", r.Headers.WwwAuthenticate.ToString ().Split (' ') [0]);
				r = get ("/default/api", "Authorization", "Basic " + Convert.ToBase64String (Encoding.UTF8.GetBytes ("skipper:ketch")));
				Assert.Equal (HttpStatusCode.OK, r.StatusCode);
			} finally {
				WebSvc.login = null;
			}
		}

		[Fact]
		public void chart_download_gets_a_file_or_the_404_text ()
		{
			string dest = data + "/Library/chart_source/NZ/nut.ico";
			clib.create_path_if (dest);
			string err = null;
			using (var done = new ManualResetEventSlim ()) {
				Mylib.WebHelpers.get_file_async (http.BaseAddress + "oak_nut.ico", dest, pct => { }, ok => done.Set (), e => { err = e; done.Set (); });
				Assert.True (done.Wait (10000));
			}
			Assert.Null (err);
			Assert.Equal (1150, new FileInfo (dest).Length);

			using (var done = new ManualResetEventSlim ()) {
				Mylib.WebHelpers.get_file_async (http.BaseAddress + "NZ5101.KAP", dest + "2", pct => { }, ok => done.Set (), e => { err = e; done.Set (); });
				Assert.True (done.Wait (10000));
			}
			Assert.StartsWith ("The remote server returned an error: (404) Not Found.", err);
			Assert.False (File.Exists (dest + "2"));
		}
	}
}
