using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using TcpLib;

namespace FenneRo
{
	// A client socket read by lines, over TCP or SSL: what WebLib talks HTTP through.
	public class Link : IDisposable
	{
		Stream stream;
		Connection c;

		public bool open(string host, int port, out string msg, bool ssl)
		{
			try {
				stream = new TcpClient(host, port).GetStream();
				if(ssl) {
					var s = new SslStream(stream);
					s.AuthenticateAsClient(host);
					stream = s;
				}
				c = new Connection(stream);
				msg = "connected";
				return true;
			} catch(Exception ex) {
				msg = ex.Message;
				return false;
			}
		}

		public bool netprintf(string format, params object[] args)
		{
			return c.write(args.Length == 0 ? format : string.Format(format, args));
		}

		// the line keeps its "\r\n"
		public bool readline(out string line, string who, int timeout_ms, out bool timedout, out string reason)
		{
			c.timeout(timeout_ms);
			line = c.readline();
			timedout = c.timedout;
			reason = line == null ? who + (timedout ? ": timed out" : ": connection closed") : "";
			if(line == null)
				return false;
			line += "\r\n";
			return true;
		}

		public bool read_exact(out string data, int n)
		{
			byte[] buf = new byte[n];
			int got = 0, r;
			while(got < n && (r = c.read(buf, got, n - got)) > 0)
				got += r;
			data = Encoding.UTF8.GetString(buf, 0, got);
			return got == n;
		}

		// all that comes until the other side closes
		public string read_rest()
		{
			var all = new MemoryStream();
			byte[] buf = new byte[16384];
			int r;
			while((r = c.read(buf, 0, buf.Length)) > 0)
				all.Write(buf, 0, r);
			return Encoding.UTF8.GetString(all.ToArray());
		}

		public void Dispose()
		{
			c?.close();
		}
	}
}
