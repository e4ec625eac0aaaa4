// Stand-in for Foundation's NSFileManager (iOS): the app container's folders and its app-group containers.
using System;
using System.IO;
using iOSHost;

namespace Foundation
{
	public enum NSSearchPathDirectory : ulong { ApplicationDirectory = 1, LibraryDirectory = 5, DocumentDirectory = 9, CachesDirectory = 13, ApplicationSupportDirectory = 14 }
	[Flags]
	public enum NSSearchPathDomain : ulong { None = 0, User = 1, Local = 2, Network = 4, System = 8, All = 0xffff }

	public partial class NSFileManager : NSObject
	{
		static NSFileManager manager;

		public static NSFileManager DefaultManager { get { return manager ?? (manager = new NSFileManager ()); } }

		// an app group's shared folder: a folder of the container here
		public NSUrl GetContainerUrl (string securityApplicationGroupIdentifier)
		{
			return NSUrl.FromFilename (Container.app_group (securityApplicationGroupIdentifier));
		}

		public NSUrl[] GetUrls (NSSearchPathDirectory directory, NSSearchPathDomain domains)
		{
			string dir;
			switch (directory) {
			case NSSearchPathDirectory.DocumentDirectory: dir = Container.documents; break;
			case NSSearchPathDirectory.LibraryDirectory: dir = Container.library; break;
			case NSSearchPathDirectory.CachesDirectory: dir = Path.Combine (Container.library, "Caches"); break;
			case NSSearchPathDirectory.ApplicationSupportDirectory: dir = Path.Combine (Container.library, "Application Support"); break;
			default: return new NSUrl[0];
			}
			return new [] { NSUrl.FromFilename (dir) };
		}

		public bool FileExists (string path) { return File.Exists (path) || Directory.Exists (path); }
	}
}
