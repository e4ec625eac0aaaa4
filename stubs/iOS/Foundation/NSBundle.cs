// Stand-in for Foundation's NSBundle (iOS): the app bundle NavApp.app beside the program, with its Info.plist.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using iOSHost;

namespace Foundation
{
	public partial class NSBundle : NSObject
	{
		static NSBundle main;
		NSDictionary info;

		NSBundle (string path) { BundlePath = path; }

		public static NSBundle MainBundle { get { return main ?? (main = new NSBundle (Container.bundle)); } }
		public string BundlePath { get; private set; }
		public string ResourcePath { get { return BundlePath; } }

		// the file's path, or null when the bundle has no such file
		public string PathForResource (string name, string ofType)
		{
			var file = string.IsNullOrEmpty (ofType) ? name : name + "." + ofType.TrimStart ('.');
			var path = Path.Combine (ResourcePath, file);
			return File.Exists (path) || Directory.Exists (path) ? path : null;
		}

		NSDictionary InfoDictionary {
			get {
				if (info == null) {
					var file = Path.Combine (BundlePath, "Info.plist");
					var dict = File.Exists (file) ? XDocument.Load (file).Root.Elements ("dict").FirstOrDefault () : null;
					info = dict != null ? (NSDictionary)plist (dict) : new NSDictionary ();
				}
				return info;
			}
		}

		public NSObject ObjectForInfoDictionary (string key) { return InfoDictionary.ObjectForKey (new NSString (key)); }

		// an XML property list value
		static NSObject plist (XElement e)
		{
			switch (e.Name.LocalName) {
			case "dict":
				var d = new NSDictionary ();
				var items = e.Elements ().ToList ();
				for (int i = 0; i + 1 < items.Count; i += 2)
					d.host_items [new NSString (items [i].Value)] = plist (items [i + 1]);
				return d;
			case "array": return new NSArray (e.Elements ().Select (plist));
			case "integer": return new NSNumber (long.Parse (e.Value, CultureInfo.InvariantCulture));
			case "real": return new NSNumber (double.Parse (e.Value, CultureInfo.InvariantCulture));
			case "true": return new NSNumber (true);
			case "false": return new NSNumber (false);
			default: return new NSString (e.Value);
			}
		}
	}
}
