using System;
using System.Linq;
using System.Net.Sockets;

using FenneRo;
using Mylib;
using TcpLib;
using OBLADOR;

namespace LordaRel.CS
{
	// client sockets for backdoor to and from webserver 
	class Client
	{
		Link g = new Link ();
		bool isopen = false;
		bool isexit = false;
		string host = "localhost";

		public Client ()
		{
		}

		public void exit ()
		{
			isexit = true;
		}

		public static string webreq (string extra, out string reason)
		{
			string cmd = string.Format ("http://127.0.0.1:{0}", Server.port);
			
			clib.imsg ("webreq: {0}", cmd);
			string rc = FenneRo.WebLib.get_web_cmd (cmd, out reason, false);
			
			return rc;
		}
	}

	public class Server
	{
		public static int port = 7777;
		TcpServer tcp = null;
		static bool init_done = false;
		WebSvc usvc = new WebSvc ();

		public Server ()
		{
			general_init ();
			return;
		}
		
		public static void general_init ()
		{
			// The static flag makes this run once per process, however many Server objects are
			// made.
			if (init_done)
				return;
			init_done = true;
			
			CSApp.setup_cs_folders ();
			clib.init_log_files ();
			// Debug is on only for the two startup lines and switched off again after them.
			clib.set_debug (true);

			clib.imsg ("Logging home {0}", clib.log_file ("imsg.log"));
			clib.imsg ("Starting {2} Version {0} Build {1}", clib.Version (), clib.Build (), clib.Product_Name ());
			
			clib.set_debug (false);
			clib.log_idle ();
		}

		public void listen ()
		{
			tcp = new TcpServer (usvc, null, port, false);
			tcp.Start ();
			
			if (tcp.alt_port != port) {
				// adjust to actual port, happens when default port in use
				port = tcp.alt_port;
				clib.imsg ("Server actually running on port {0}", port);
			}
		}

		public void unlisten ()
		{
			if (tcp == null)
				return;
			
			tcp.Stop ();
			// Clearing tcp makes a repeated unlisten do nothing.
			tcp = null;
		}
	}
}
