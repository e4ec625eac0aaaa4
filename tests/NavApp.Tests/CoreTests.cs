using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using FenneRo;
using FenneRo.Extensions;
using LordaRel.IOSLib;
using LordaRel.XP;
using OBLADOR;
using Xunit;

namespace NavApp.Tests
{
	// clib, Log and the status-page helpers; one class, as the logs are process-wide.
	public class CoreTests
	{
		static string tmpdir ()
		{
			string d = Path.Combine (Path.GetTempPath (), "navapp-tests-" + Guid.NewGuid ().ToString ("N"));
			Directory.CreateDirectory (d);
			return d;
		}

		[Fact]
		public void atoi_reads_the_leading_number_as_c_does ()
		{
			Assert.Equal (204, clib.atoi ("204 put worked file overwritten"));
			Assert.Equal (1234, clib.atoi (" 1234\r\n"));
			Assert.Equal (8, clib.atoi ("8.1"));
			Assert.Equal (-12, clib.atoi ("-12"));
			Assert.Equal (0, clib.atoi ("none"));
			Assert.Equal (1466000000L, clib.atol ("1466000000|3"));
		}

		[Fact]
		public void http_status_code_is_the_second_word ()
		{
			var ww = "HTTP/1.0 404 Not Found\r\n".string_words ();
			Assert.Equal (4, ww.Count);
			Assert.Equal (404, clib.atoi (ww [1]));
		}

		[Fact]
		public void log_lines_land_in_their_files_and_tail_shows_the_last ()
		{
			string dir = tmpdir () + "/Library/cs";
			clib.set_log (dir);
			clib.init_log_files ();
			clib.imsg ("Starting {0} Version {1}", "NavApp", 1);
			clib.webmsg ("{0}", "GET /status");

			string t = clib.tail (clib.imsg_fname (), 2000);
			Assert.EndsWith ("Starting NavApp Version 1\n", t);
			Assert.DoesNotContain ("GET /status", t);
			Assert.EndsWith ("GET /status\n", File.ReadAllText (clib.log_file ("web.log")));

			clib.log_idle ();
			clib.imsg ("{0}", "after idle");
			Assert.Equal ("idle\n", clib.tail (clib.imsg_fname (), 5));
			Assert.Equal ("", clib.tail (dir + "/none.log", 5));
		}

		[Fact]
		public void app_log_is_flushed_and_read_back_for_mailing ()
		{
			Log.console_only = false;
			Log.log_init (tmpdir () + "/Library");
			Log.imsg ("upload error: {x}");
			Log.imsg ("VAL={0}", 2);
			string all = Encoding.UTF8.GetString (Log.read_all ());
			Log.console_only = true;

			Assert.Contains ("upload error: {x}\n", all);
			Assert.Contains ("VAL=2\n", all);
			Assert.EndsWith ("/Library/imsg.log", Log.log_path ());
		}

		[Fact]
		public void path_helpers_split_at_the_last_slash ()
		{
			Assert.Equal ("/docs", "/docs/sub/".pathonly ().pathonly ());
			Assert.Equal ("/home/u", Lib.pathonly ("/home/u/Documents"));
			Assert.Equal ("NZ5101.KAP", clib.fileonly ("/BSB_ROOT/NZ51/NZ5101.KAP"));
			Assert.Equal ("50_1", clib.name_only ("/charts/50_1.kap"));
		}

		[Fact]
		public void folders_are_made_for_the_files_written_next ()
		{
			string d = tmpdir ();
			string kap = d + "/Library/chart_source/PC/a.kap";
			clib.create_path_if (kap);
			Assert.True (Directory.Exists (d + "/Library/chart_source/PC"));
			Assert.False (Directory.Exists (kap));

			clib.touch (d + "/Library/chart_404/b.kap");
			Assert.True (File.Exists (d + "/Library/chart_404/b.kap"));

			clib.set_work (d + "/Library/cs");
			Assert.Equal (d + "/Library/cs/mida/web/charts/x.html", clib.work ("mida/web" + "/charts/x.html"));
		}

		[Fact]
		public void sizes_read_as_text ()
		{
			Assert.Equal ("50,000", clib.format_num (50000));
			Assert.Equal ("12.3MB", clib.format_mb (12345678));
			Assert.Equal ("1.5GB", LordaRel.VeltaZa.veltaza.int_pretty (1500000000));
			Assert.Equal ("2GB", LordaRel.VeltaZa.veltaza.int_pretty (2500000000));
		}

		// attachments and downloads are typed by the first known extension found in the name
		[Fact]
		public void mime_types_by_extension ()
		{
			Assert.Equal ("image/PNG", Mime.content_type ("Bay.PNG"));
			Assert.Equal ("audio/mpeg", Mime.content_type ("a.mp3.txt"));
			Assert.Equal ("application/rss+xml", Mime.content_type ("rss.xml"));
		}

		[Fact]
		public void status_page_shows_the_last_record_of_each_key ()
		{
			BugHunt.record ("accuracy", "lat={0} accuracy={1}", -41, 5);
			BugHunt.record ("accuracy", "lat={0} accuracy={1}", -41, 10);
			string s = BugHunt.show_record ();
			Assert.Contains ("accuracy = ", s);
			Assert.Contains ("lat=-41 accuracy=10\n", s);
			Assert.DoesNotContain ("accuracy=5", s);
		}

		[Fact]
		public void memory_text_reaches_the_status_line ()
		{
			string got = null;
			var status_line = Dbg.cb_log_memory;
			Dbg.cb_log_memory = t => got = t;
			Dbg.mem_log ();
			Dbg.cb_log_memory = status_line;
			Assert.StartsWith ("MEM=", got);
		}

		// An HTTP/1.0 answer without a Content-Length runs to the close of the connection; the GET
		// and the POST each read it whole, and close their side once they have it.
		[Fact]
		public void an_answer_without_a_length_is_read_to_the_close_and_the_link_closed ()
		{
			var listener = new TcpListener (IPAddress.Loopback, 0);
			listener.Start ();
			string url = "http://127.0.0.1:" + ((IPEndPoint) listener.LocalEndpoint).Port + "/api";
			var closed = Task.Run (() => {
				var seen = new bool [2];
				for (int i = 0; i < 2; i++)
					using (var client = listener.AcceptTcpClient ()) {
						var s = client.GetStream ();
						s.Write (Encoding.ASCII.GetBytes ("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\n\r\nno length\r\nat all"));
						client.Client.Shutdown (SocketShutdown.Send);
						s.ReadTimeout = 3000;
						try {
							while (s.Read (new byte [4096], 0, 4096) > 0)
								;
							seen [i] = true;
						} catch (IOException) {
						}
					}
				return seen;
			});
			string reason;
			string got = WebLib.get_web_cmd (url, 10, out reason, false);
			string posted = WebLib.web_post (url, new NameValueCollection { { "a", "1" } }, 10, out reason, false);
			bool[] ends = closed.Result;
			listener.Stop ();
			Assert.Equal ("no length\r\nat all", got);
			Assert.Equal ("no length\r\nat all", posted);
			Assert.Equal (new [] { true, true }, ends);
		}
	}
}
