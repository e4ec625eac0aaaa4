// Stand-in for Foundation's NSDictionary (iOS): keys to objects (launch options, the Info.plist).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
	public partial class NSDictionary : NSObject, IEnumerable<KeyValuePair<NSObject, NSObject>>
	{
		internal readonly Dictionary<NSObject, NSObject> host_items = new Dictionary<NSObject, NSObject> ();

		public NSDictionary () { }

		public nuint Count { get { return (nuint)host_items.Count; } }
		public NSObject[] Keys { get { return host_items.Keys.ToArray (); } }
		public NSObject[] Values { get { return host_items.Values.ToArray (); } }
		public NSObject this [NSObject key] { get { return ObjectForKey (key); } }
		public NSObject this [string key] { get { return ObjectForKey (new NSString (key)); } }
		public NSObject ObjectForKey (NSObject key) { return key != null && host_items.TryGetValue (key, out var v) ? v : null; }
		public bool ContainsKey (NSObject key) { return host_items.ContainsKey (key); }

		public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator () { return host_items.GetEnumerator (); }
		IEnumerator IEnumerable.GetEnumerator () { return host_items.GetEnumerator (); }
	}
}
