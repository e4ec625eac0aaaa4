using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using LordaRel.CS;

namespace TcpLib
{
	// Listens on a TCP port and runs the requests of each connection through the WebSvc, on a
	// thread of its own. When the port is taken the next free one is used: alt_port.
	public class TcpServer
	{
		WebSvc svc;
		X509Certificate cert;
		int port;
		bool ssl;
		TcpListener listener;
		public int alt_port;

		public TcpServer(WebSvc svc, X509Certificate cert, int port, bool ssl)
		{
			this.svc = svc;
			this.cert = cert;
			this.port = port;
			this.ssl = ssl;
		}

		public void Start()
		{
			for(alt_port = port; ; alt_port++) {
				try {
					listener = new TcpListener(IPAddress.Any, alt_port);
					listener.Start();
					break;
				} catch(SocketException) when(alt_port < port + 100) {
				}
			}
			var l = listener;
			new Thread(() => accept(l)) { IsBackground = true, Name = "tcp " + alt_port }.Start();
		}

		public void Stop()
		{
			listener.Stop();
		}

		void accept(TcpListener l)
		{
			while(true) {
				Socket s;
				try {
					s = l.AcceptSocket();
				} catch(Exception) {
					return;		// stopped
				}
				new Thread(() => serve(s)) { IsBackground = true }.Start();
			}
		}

		void serve(Socket s)
		{
			try {
				s.ReceiveTimeout = 60000;
				Stream st = new NetworkStream(s, true);
				if(ssl) {
					var ss = new SslStream(st);
					ss.AuthenticateAsServer(cert);
					st = ss;
				}
				svc.accept(new Connection(st));
			} catch(Exception ex) {
				WebModule.imsg("tcp: {0}", ex.Message);
				s.Close();
			}
		}
	}
}
