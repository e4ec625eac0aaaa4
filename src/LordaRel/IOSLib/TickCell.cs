/*
 * Checkmark rows that form a single-choice group. Cells given the same List<TickCell> join it on
 * update. Tapping an unticked row ticks it, clears the others in the list and reports that row's
 * Tag through the callback.
 */
using System;
using System.Collections.Generic;

using Foundation;
using UIKit;

namespace LordaRel.IOSLib
{
	public class TickCell : UITableViewCell
	{
		private Action<int> switch_seg_cb;
		private List<TickCell> set = null;
		
		/// <summary>
		/// This is set only when GetCell builds a new cell; RowSelected uses it to deselect the
		/// row.
		/// </summary>
		public UITableView tv;

		public TickCell() : base (UITableViewCellStyle.Subtitle, "TickCell")
		{
		}

		public static TickCell GetCell(UITableView tv)
		{
			TickCell cell = tv.DequeueReusableCell("TickCell") as TickCell;
			if(cell != null)
			{
				return cell;
			}
			cell = new TickCell();
			cell.tv = tv;
			return cell;
		}

		public TickCell update(string label, string comment, int tag, List<TickCell> new_set, bool ticked, Action<int> switch_cb)
		{
			this.Tag = tag;
			TextLabel.Text = label;
			DetailTextLabel.Text = comment;
			switch_seg_cb = switch_cb;
			set = new_set;
			set_add(set);
			set_update(set, ticked, false);
			return this;
		}
		private void set_add(List<TickCell> set)
		{
			if(set == null)
			{
				return;
			}
			foreach(TickCell that in set)
			{
				// Membership is checked by reference, so repeated updates never add the same cell
				// twice.
				if(that == this)
				{
					return;
				}
			}
			set.Add(this);
		}
		private void set_update(List<TickCell> set, bool ticked, bool full_propagate)
		{
			Accessory = ticked?UITableViewCellAccessory.Checkmark : UITableViewCellAccessory.None;

			// Unticking during an update affects only this cell; ticking, or a full propagate,
			// clears every other cell in the list.
			if(!ticked && !full_propagate)
			{
				return;
			}
			if(set == null)
			{
				return;
			}
			foreach(TickCell that in set)
			{
				if(that == this)
				{
					continue;
				}
				that.Accessory = UITableViewCellAccessory.None;
			}
		}
		public override void LayoutSubviews()
		{
			base.LayoutSubviews();
		}

		public void RowSelected()
		{
			// Tapping the row that is already ticked skips the callback and the deselect.
			if(Accessory == UITableViewCellAccessory.Checkmark)
			{
				return;
			}
			// With A ticked and B not, tapping B gives B the checkmark, clears A, passes B's Tag
			// to the callback and deselects B's row.
			set_update(set, true, true);
			if(switch_seg_cb != null)
			{
				switch_seg_cb((int)Tag);
			}
			tv.DeselectRow(tv.IndexPathForCell(this), true);
		}
	}
}
