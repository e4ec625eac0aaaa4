// Stand-in for Foundation's NSData (iOS): a block of bytes, read from and saved to files.
using System;
using System.IO;
using System.Text;

namespace Foundation
{
	public partial class NSData : NSObject
	{
		internal byte[] host_bytes = new byte[0];

		public NSData () { }

		public static NSData FromArray (byte[] buffer) { return new NSData { host_bytes = (byte[])buffer.Clone () }; }
		public static NSData FromString (string s) { return new NSData { host_bytes = Encoding.UTF8.GetBytes (s) }; }

		// null when the file cannot be read
		public static NSData FromFile (string path)
		{
			try {
				return new NSData { host_bytes = File.ReadAllBytes (path) };
			} catch (Exception) {
				return null;
			}
		}

		public nuint Length { get { return (nuint)host_bytes.Length; } }
		public byte[] ToArray () { return (byte[])host_bytes.Clone (); }
		public Stream AsStream () { return new MemoryStream (host_bytes, false); }

		public bool Save (string file, bool auxiliaryFile, out NSError error)
		{
			error = null;
			try {
				if (auxiliaryFile) {
					var tmp = file + ".tmp";
					File.WriteAllBytes (tmp, host_bytes);
					File.Move (tmp, file, true);
				} else
					File.WriteAllBytes (file, host_bytes);
				return true;
			} catch (Exception e) {
				error = new NSError (NSError.CocoaErrorDomain, 512, e.Message);
				return false;
			}
		}

		public bool Save (string file, bool auxiliaryFile)
		{
			NSError e;
			return Save (file, auxiliaryFile, out e);
		}

		public override string ToString () { return Encoding.UTF8.GetString (host_bytes); }
	}
}
