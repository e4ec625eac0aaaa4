/*
 * A cell with a segmented control whose segments are rebuilt from a string array on each update;
 * the chosen index goes back through a callback.
 */
using System;

using Foundation;
using UIKit;

namespace LordaRel.IOSLib
{
	public class SegmentCell : UITableViewCell
	{
		private Action<int> switch_seg_cb;
		private UISegmentedControl segments;
			
		public SegmentCell() : base (UITableViewCellStyle.Subtitle, "SegmentCell")
		{
			segments = new UISegmentedControl(new CoreGraphics.CGRect(0,7,30,30));
			segments.ValueChanged += (o,e) =>
			{
				if(switch_seg_cb == null)
				{
					return;
				}
				switch_seg_cb((int)segments.SelectedSegment);
			};
			this.ContentView.Add(segments);
		}

		public static SegmentCell GetCell(UITableView tv)
		{
			SegmentCell cell = tv.DequeueReusableCell("SegmentCell") as SegmentCell;
			if(cell != null)
			{
				return cell;
			}
			return new SegmentCell();
		}

		public SegmentCell update(string label, string comment, string[] vals, int sel, Action<int> switch_cb)
		{
			TextLabel.Text = label;
			DetailTextLabel.Text = comment;
			switch_seg_cb = switch_cb;
			Accessory = UITableViewCellAccessory.None;
			// Clearing first keeps segments from an earlier row off a reused cell, and each value
			// is then appended at the current end.
			segments.RemoveAllSegments();
			foreach(string val in vals)
			{
				segments.InsertSegment(val, segments.NumberOfSegments, false);
			}
			segments.SelectedSegment = (nint)sel;

			return this;
		}

		public override void LayoutSubviews()
		{
			base.LayoutSubviews();
			CoreGraphics.CGRect frm = segments.Frame;
			CoreGraphics.CGRect bounds = segments.Superview.Superview.Bounds;
			// The control takes one third of the width: for a width of 320, sz is about 106.7, so
			// it spans x 183.3 to 290.
			nfloat sz = bounds.Width / 3.0f;
			segments.Frame = new CoreGraphics.CGRect(2*sz-30, frm.Top, sz, frm.Height);
		}

		/// <summary>
		/// This is left empty, and RowSelectApply does not route to this type, so changes arrive
		/// only through the control.
		/// </summary>
		public void RowSelected()
		{
		}
	}
}
