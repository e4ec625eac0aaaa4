// Stand-in for UIKit's UISegmentedControl (iOS): titled segments of equal width; a tap chooses the segment under it and raises ValueChanged.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;

namespace UIKit
{
	public partial class UISegmentedControl : UIControl
	{
		readonly List<string> segments = new List<string> ();
		nint selected = -1;

		public UISegmentedControl () { }
		public UISegmentedControl (CGRect frame) : base (frame) { }
		public UISegmentedControl (IntPtr handle) : base (handle) { }

		public nint NumberOfSegments { get { return segments.Count; } }

		public nint SelectedSegment {
			get { return selected; }
			set { selected = value >= 0 && value < segments.Count ? value : -1; }
		}

		public void InsertSegment (string title, nint pos, bool animated)
		{
			segments.Insert ((int)Math.Max (0, Math.Min ((long)pos, segments.Count)), title);
			if (selected >= pos && selected >= 0)
				selected++;
		}

		public void RemoveAllSegments ()
		{
			segments.Clear ();
			selected = -1;
		}

		internal override void host_tapped (UITouch touch)
		{
			if (segments.Count == 0 || Bounds.Width <= 0)
				return;
			var x = touch.LocationInView (this).X;
			int i = (int)Math.Max (0, Math.Min (segments.Count - 1, Math.Floor (x / (Bounds.Width / segments.Count))));
			if (i == selected)
				return;
			selected = i;
			SendActionForControlEvents (UIControlEvent.ValueChanged);
		}

		public override string host_describe ()
		{
			return string.Join (" | ", segments.Select ((s, i) => i == selected ? "[" + s + "]" : s));
		}
	}
}
