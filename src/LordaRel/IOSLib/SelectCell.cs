/*
 * A cell showing a label, a subtitle and a right-aligned value, with an optional tap callback that
 * also turns on a disclosure arrow.
 */
using System;

using Foundation;
using UIKit;

namespace LordaRel.IOSLib
{
	public class SelectCell : UITableViewCell
	{
		private Action show_more_cb;
		private UILabel selectLabel;
			
		public SelectCell() : base (UITableViewCellStyle.Subtitle, "SelectCell")
		{
			selectLabel = new UILabel(new CoreGraphics.CGRect(0,7,30,30));
			// The components here run from 0 to 1, so the value text is half-transparent blue.
			selectLabel.TextColor = UIColor.FromRGBA(0,0,1,0.5f);
			selectLabel.TextAlignment = UITextAlignment.Right;
			this.ContentView.Add(selectLabel);
		}

		public static SelectCell GetCell(UITableView tv)
		{
			SelectCell cell = tv.DequeueReusableCell("SelectCell") as SelectCell;
			if(cell != null)
			{
				return cell;
			}
			return new SelectCell();
		}
		/// <summary>
		/// Returns null when the cell is of another type.
		/// </summary>
		public static SelectCell cast(UITableViewCell cell)
		{
			return cell as SelectCell;
		}

		public SelectCell update(string label, string comment, string val, Action more_cb)
		{
			TextLabel.Text = label;
			DetailTextLabel.Text = comment;
			show_more_cb = more_cb;
			if(show_more_cb != null)
			{
				Accessory = UITableViewCellAccessory.DisclosureIndicator;
			}
			else
			{
				Accessory = UITableViewCellAccessory.None;
			}

			selectLabel.Text = val;

			return this;
		}

		public override void LayoutSubviews()
		{
			base.LayoutSubviews();
			CoreGraphics.CGRect frm = selectLabel.Frame;
			CoreGraphics.CGRect bounds = selectLabel.Superview.Superview.Bounds;
			// The frame starts at x 0 and stops 30 points short of the view two levels up, so the
			// right-aligned text ends 30 points from that edge.
			selectLabel.Frame = new CoreGraphics.CGRect(0, frm.Top, bounds.Width-30, frm.Height);
		}

		public void RowSelected()
		{
			if(show_more_cb == null)
			{
				return;
			}
			show_more_cb();
		}
		
		/// <summary>
		/// Changes only the shown value; the callback and accessory stay as the last update set
		/// them.
		/// </summary>
		public void update_value(string val)
		{
			selectLabel.Text = val;
		}
	}
}
