// Stand-in for UIKit's UITableView (iOS): sections of rows from its data source, laid out as cell subviews with reuse; a tap selects a row, a drag scrolls.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	public enum UITableViewScrollPosition : long { None, Top, Middle, Bottom }

	public partial class UITableView : UIScrollView
	{
		class host_section { public nfloat y, header; public string title; public nfloat[] rows; }
		const float header_height = 28;

		NSObject data, dlg;
		bool loaded;
		List<host_section> sections = new List<host_section> ();
		readonly Dictionary<NSIndexPath, UITableViewCell> visible = new Dictionary<NSIndexPath, UITableViewCell> ();
		readonly Dictionary<nint, UITableViewHeaderFooterView> headers = new Dictionary<nint, UITableViewHeaderFooterView> ();
		readonly Dictionary<string, Stack<UITableViewCell>> reusable = new Dictionary<string, Stack<UITableViewCell>> ();
		NSIndexPath selected;
		UIView header_view;
		CGPoint touch_start;
		bool touch_tap;

		public UITableView () { AlwaysBounceVertical = true; }
		public UITableView (CGRect frame) : base (frame) { AlwaysBounceVertical = true; }

		public UITableViewDataSource DataSource { get { return data as UITableViewDataSource; } set { data = value; host_unload (); } }
		public UITableViewDelegate Delegate { get { return dlg as UITableViewDelegate; } set { dlg = value; } }
		public UITableViewSource Source { get { return data as UITableViewSource; } set { data = dlg = value; host_unload (); } }

		public nfloat RowHeight { get; set; } = 44;
		public UIColor SeparatorColor { get; set; }
		public UITableViewCellSeparatorStyle SeparatorStyle { get; set; } = UITableViewCellSeparatorStyle.SingleLine;

		public UIView TableHeaderView {
			get { return header_view; }
			set {
				header_view?.RemoveFromSuperview ();
				header_view = value;
				if (value != null)
					AddSubview (value);
				host_unload ();
			}
		}

		host_table_data source { get { return data as host_table_data; } }
		host_table_delegate actions { get { return dlg as host_table_delegate; } }

		void host_unload ()
		{
			loaded = false;
			SetNeedsLayout ();
		}

		// asks the data source again for everything, and shows the rows in view
		public void ReloadData ()
		{
			foreach (var ip in visible.Keys.ToArray ())
				host_hide (ip);
			foreach (var h in headers.Values)
				h.RemoveFromSuperview ();
			headers.Clear ();
			loaded = true;
			sections = new List<host_section> ();
			nfloat y = header_view != null ? header_view.Frame.Height : 0;
			nint n = source?.NumberOfSections (this) ?? 0;
			for (nint s = 0; s < n; s++) {
				var sec = new host_section { y = y, title = source.TitleForHeader (this, s) };
				sec.header = sec.title != null ? header_height : 0;
				sec.rows = new nfloat [(int)source.RowsInSection (this, s)];
				for (int r = 0; r < sec.rows.Length; r++)
					sec.rows [r] = actions?.GetHeightForRow (this, NSIndexPath.FromRowSection (r, s)) ?? RowHeight;
				y += sec.header + (nfloat)sec.rows.Sum (h => (double)h);
				sections.Add (sec);
			}
			ContentSize = new CGSize (Bounds.Width, y);
			if (selected != null && (selected.Section >= sections.Count || selected.Row >= sections [(int)selected.Section].rows.Length))
				selected = null;
			host_layout_rows ();
		}

		public override void LayoutSubviews ()
		{
			base.LayoutSubviews ();
			if (!loaded)
				ReloadData ();
			else
				host_layout_rows ();
		}

		internal override void host_scrolled ()
		{
			host_layout_rows ();
			actions?.Scrolled (this);
		}

		CGRect host_row_rect (host_section sec, nint s, nint r)
		{
			nfloat y = sec.y + sec.header;
			for (int i = 0; i < r; i++)
				y += sec.rows [i];
			return new CGRect (0, y, Bounds.Width, sec.rows [(int)r]);
		}

		// the cells of the rows in view are subviews; those that scroll away go to the reuse pool
		void host_layout_rows ()
		{
			if (!loaded)
				return;
			var b = Bounds;
			if (header_view != null)
				header_view.Frame = new CGRect (0, 0, b.Width, header_view.Frame.Height);
			var shown = new HashSet<NSIndexPath> ();
			for (int s = 0; s < sections.Count; s++) {
				var sec = sections [s];
				for (int r = 0; r < sec.rows.Length; r++) {
					var f = host_row_rect (sec, s, r);
					if (f.Bottom <= b.Top || f.Top >= b.Bottom)
						continue;
					var ip = NSIndexPath.FromRowSection (r, s);
					shown.Add (ip);
					if (!visible.TryGetValue (ip, out var cell)) {
						cell = source.GetCell (this, ip);
						visible [ip] = cell;
						cell.Selected = ip.Equals (selected);
						AddSubview (cell);
						actions?.WillDisplay (this, cell, ip);
					}
					cell.Frame = f;
					cell.SetNeedsLayout ();
				}
			}
			foreach (var ip in visible.Keys.Where (k => !shown.Contains (k)).ToArray ())
				host_hide (ip);
			foreach (var c in VisibleCells.Reverse ())
				SendSubviewToBack (c);	// in row order, under the section headers
			// a section's header stays at the top while its rows scroll under it
			for (int s = 0; s < sections.Count; s++) {
				var sec = sections [s];
				nfloat end = sec.y + sec.header + (nfloat)sec.rows.Sum (h => (double)h);
				bool show = sec.title != null && end > b.Top && sec.y < b.Bottom;
				headers.TryGetValue (s, out var hv);
				if (!show) {
					hv?.RemoveFromSuperview ();
					headers.Remove (s);
					continue;
				}
				if (hv == null) {
					headers [s] = hv = new UITableViewHeaderFooterView ();
					hv.TextLabel.Text = sec.title;
					AddSubview (hv);
					actions?.WillDisplayHeaderView (this, hv, s);
				}
				hv.Frame = new CGRect (0, (nfloat)Math.Min (Math.Max ((double)sec.y, (double)b.Top), (double)(end - sec.header)), b.Width, sec.header);
				BringSubviewToFront (hv);
			}
		}

		void host_hide (NSIndexPath ip)
		{
			var cell = visible [ip];
			visible.Remove (ip);
			cell.RemoveFromSuperview ();
			if (cell.ReuseIdentifier == null)
				return;
			if (!reusable.TryGetValue (cell.ReuseIdentifier, out var pool))
				reusable [cell.ReuseIdentifier] = pool = new Stack<UITableViewCell> ();
			pool.Push (cell);
		}

		public UITableViewCell DequeueReusableCell (string identifier)
		{
			return identifier != null && reusable.TryGetValue (identifier, out var pool) && pool.Count > 0 ? pool.Pop () : null;
		}

		public UITableViewCell CellAt (NSIndexPath indexPath)
		{
			return indexPath != null && visible.TryGetValue (indexPath, out var c) ? c : null;
		}

		public NSIndexPath IndexPathForCell (UITableViewCell cell)
		{
			return visible.FirstOrDefault (kv => kv.Value == cell).Key;
		}

		public UITableViewCell[] VisibleCells {
			get { return visible.OrderBy (kv => (long)kv.Key.Section).ThenBy (kv => (long)kv.Key.Row).Select (kv => kv.Value).ToArray (); }
		}

		public NSIndexPath IndexPathForSelectedRow { get { return selected; } }

		public void SelectRow (NSIndexPath indexPath, bool animated, UITableViewScrollPosition scrollPosition)
		{
			if (selected != null && CellAt (selected) is UITableViewCell old)
				old.Selected = false;
			selected = indexPath;
			if (CellAt (indexPath) is UITableViewCell c)
				c.Selected = true;
		}

		public void DeselectRow (NSIndexPath indexPath, bool animated)
		{
			if (indexPath == null || !indexPath.Equals (selected))
				return;
			selected = null;
			if (CellAt (indexPath) is UITableViewCell c)
				c.Selected = false;
		}

		// a tap on a row (that takes touches) selects it and tells the delegate; a drag scrolls instead
		public override void TouchesBegan (NSSet touches, UIEvent evt)
		{
			touch_start = ((UITouch)touches.AnyObject).LocationInView (this);
			touch_tap = true;
		}

		public override void TouchesMoved (NSSet touches, UIEvent evt)
		{
			var p = ((UITouch)touches.AnyObject).LocationInView (this);
			if (Math.Abs (p.X - touch_start.X) > 10 || Math.Abs (p.Y - touch_start.Y) > 10)
				touch_tap = false;
		}

		public override void TouchesCancelled (NSSet touches, UIEvent evt) { touch_tap = false; }

		public override void TouchesEnded (NSSet touches, UIEvent evt)
		{
			if (!touch_tap)
				return;
			touch_tap = false;
			var p = ((UITouch)touches.AnyObject).LocationInView (this);
			var hit = visible.FirstOrDefault (kv => kv.Value.Frame.Contains (p));
			if (hit.Key == null || !hit.Value.UserInteractionEnabled || headers.Values.Any (h => h.Frame.Contains (p)))
				return;
			SelectRow (hit.Key, false, UITableViewScrollPosition.None);
			actions?.RowSelected (this, hit.Key);
		}

		public override string host_describe ()
		{
			int rows = sections.Sum (s => s.rows.Length);
			var d = rows + " rows" + (sections.Count > 1 ? " in " + sections.Count + " sections" : "");
			return ContentOffset.Y != 0 ? d + " offset=" + ContentOffset.Y : d;
		}
	}
}
