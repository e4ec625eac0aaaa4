using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace TcpLib
{
	// One client connection: lines and bytes read through a buffer, and what is written back.
	public class Connection
	{
		Stream stream;
		byte[] inbuf = new byte[16384];
		int inpos, inlen;
		public DateTime last_read = DateTime.Now;
		public bool timedout;
		public long sent;		// bytes written for the current request
		public bool ended;

		public Connection(Stream s)
		{
			stream = s;
		}

		// a line without its end; null when the input has ended
		public string readline()
		{
			var sb = new StringBuilder();
			while(true) {
				if(inpos == inlen && !fill())
					return sb.Length > 0 ? sb.ToString() : null;
				char c = (char)inbuf[inpos++];
				if(c == '\n')
					return sb.ToString().TrimEnd('\r');
				sb.Append(c);
			}
		}

		public int read(byte[] buf, int off, int len)
		{
			if(inpos == inlen && !fill())
				return 0;
			int n = Math.Min(len, inlen - inpos);
			Buffer.BlockCopy(inbuf, inpos, buf, off, n);
			inpos += n;
			return n;
		}

		bool fill()
		{
			inpos = inlen = 0;
			try {
				inlen = stream.Read(inbuf, 0, inbuf.Length);
			} catch(IOException ex) {
				timedout = (ex.InnerException as SocketException)?.SocketErrorCode == SocketError.TimedOut;
			}
			last_read = DateTime.Now;
			return inlen > 0;
		}

		public void timeout(int ms)
		{
			stream.ReadTimeout = ms;
		}

		public bool write(string s)
		{
			byte[] b = Encoding.UTF8.GetBytes(s);
			return Write(b, 0, b.Length);
		}

		public bool Write(byte[] buf, int off, int len)
		{
			try {
				stream.Write(buf, off, len);
				sent += len;
				return true;
			} catch(Exception) {
				ended = true;
				return false;
			}
		}

		// the connection closes once the current answer is out
		public void EndConnection()
		{
			ended = true;
		}

		public void close()
		{
			stream.Dispose();
		}
	}
}
