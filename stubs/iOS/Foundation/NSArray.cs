// Stand-in for Foundation's NSArray (iOS): an ordered list of objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
	public partial class NSArray : NSObject, IEnumerable<NSObject>
	{
		internal readonly List<NSObject> host_items;

		internal NSArray (IEnumerable<NSObject> items) { host_items = items.ToList (); }

		public nuint Count { get { return (nuint)host_items.Count; } }
		public NSObject this [nint index] { get { return host_items [(int)index]; } }

		public IEnumerator<NSObject> GetEnumerator () { return host_items.GetEnumerator (); }
		IEnumerator IEnumerable.GetEnumerator () { return host_items.GetEnumerator (); }
	}
}
