using System;
using System.IO;

namespace LordaRel.CS
{
	// A file open for reading, or for writing (new or appended), as the web modules use it.
	public class SimpleStream
	{
		FileStream fs;
		string fname;

		public bool isopen { get { return fs != null; } }

		public bool open(string fname, bool isread, bool isappend, out string reason)
		{
			reason = "";
			this.fname = fname;
			try {
				if(isread)
					fs = new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				else
					fs = new FileStream(fname, isappend ? FileMode.Append : FileMode.Create, FileAccess.Write);
			} catch(Exception ex) {
				reason = ex.Message;
				fs = null;
			}
			return fs != null;
		}

		public int read(byte[] buf, int off, int len)
		{
			return fs.Read(buf, off, len);
		}

		public bool write(byte[] buf, int off, int len)
		{
			try {
				fs.Write(buf, off, len);
				return true;
			} catch(Exception ex) {
				FenneRo.clib.webmsg("SimpleStream: write {0} failed {1}", fname, ex.Message);
				return false;
			}
		}

		public bool close()
		{
			if(fs == null)
				return false;
			try {
				fs.Dispose();
				return true;
			} catch(Exception) {
				return false;
			} finally {
				fs = null;
			}
		}

		public void delete()
		{
			close();
			File.Delete(fname);
		}

		public DateTime lastmodified()
		{
			return File.GetLastWriteTimeUtc(fname);
		}

		public string etag()
		{
			return string.Format("\"{0:x}-{1:x}\"", lastmodified().Ticks, new FileInfo(fname).Length);
		}
	}
}
