using System;
using System.IO;
using SharpCompress.Archives;
using SharpCompress.Common;
using OBLADOR;

namespace LordaRel.IOSLib
{
	public static class ZipStuff
	{
		// Unpacks an archive (zip, rar, 7z, tar) into the folder it lies in, keeping its folders.
		public static void read_rarfile (string path)
		{
			string dest = Path.GetDirectoryName (path);
			ArchiveFactory.WriteToDirectory (path, dest, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
			Log.imsg ("Unpacked {0} into {1}", path, dest);
		}
	}
}
