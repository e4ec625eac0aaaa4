// Stand-in for Foundation's NSSet (iOS): an unordered set of objects (touch sets here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
	public partial class NSSet : NSObject, IEnumerable<NSObject>
	{
		readonly List<NSObject> items = new List<NSObject> ();

		public NSSet () { }
		public NSSet (params NSObject[] objs) { foreach (var o in objs) if (!items.Contains (o)) items.Add (o); }

		public nuint Count { get { return (nuint)items.Count; } }
		public NSObject AnyObject { get { return items.Count > 0 ? items [0] : null; } }
		public bool Contains (NSObject o) { return items.Contains (o); }
		public NSObject[] ToArray () { return items.ToArray (); }
		public T[] ToArray<T> () where T : NSObject { return items.OfType<T> ().ToArray (); }

		public IEnumerator<NSObject> GetEnumerator () { return items.GetEnumerator (); }
		IEnumerator IEnumerable.GetEnumerator () { return items.GetEnumerator (); }
	}
}
