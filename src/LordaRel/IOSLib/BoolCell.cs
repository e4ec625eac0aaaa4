/*
 * A table cell with a switch placed near its right edge. GetCell dequeues or builds the cell and
 * update fills its labels, switch state and two callbacks. Each toggle of the switch goes to the
 * change callback, and SettingsLib.RowSelectApply calls RowSelected when the row is tapped.
 */
using System;

using Foundation;
using UIKit;

namespace LordaRel.IOSLib
{
	public class BoolCell : UITableViewCell
	{
		private Action<bool> bool_changed_cb;
		private Action show_more_cb;

		private UISwitch boolSwitch;
		
		private UITableView tv;

		public BoolCell() : base (UITableViewCellStyle.Subtitle, "BoolCell")
		{
			boolSwitch = new UISwitch(new CoreGraphics.CGRect(0,5,30,30));
			// The handler reads the callback field at toggle time, so a reused cell reports to
			// whichever callback the latest update stored.
			boolSwitch.ValueChanged += (o,e) =>
			{
				if(bool_changed_cb == null)
				{
					return;
				}
				bool_changed_cb(boolSwitch.On);
			};
			this.ContentView.Add(boolSwitch);
		}

		public static BoolCell GetCell(UITableView tv)
		{
			BoolCell cell = tv.DequeueReusableCell("BoolCell") as BoolCell;
			if(cell == null)
			{
				cell = new BoolCell();
			}
			cell.tv = tv;
			return cell;
		}

		public BoolCell update(string label, string comment, bool val, Action<bool> changed_cb, Action more_cb)
		{
			TextLabel.Text = label;
			DetailTextLabel.Text = comment;
			show_more_cb = more_cb;
			bool_changed_cb = changed_cb;
			// A non-null more_cb makes the row highlight with a disclosure arrow; with null the
			// row shows neither.
			if(show_more_cb != null)
			{
				Accessory = UITableViewCellAccessory.DisclosureIndicator;
				SelectionStyle = UITableViewCellSelectionStyle.Default;
			}
			else
			{
				Accessory = UITableViewCellAccessory.None;
				SelectionStyle = UITableViewCellSelectionStyle.None;
			}

			boolSwitch.On = val;

			return this;
		}

		public override void LayoutSubviews()
		{
			base.LayoutSubviews();
				if(show_more_cb != null)
				{
					var frame = boolSwitch.Frame;
					// The position is measured from the view two levels above the switch: for a
					// width of 320 the switch starts at x 230.
					frame.X = boolSwitch.Superview.Superview.Bounds.Width - 90;
					boolSwitch.Frame = frame;
				}
				else
				{
					var frame = boolSwitch.Frame;
					frame.X = boolSwitch.Superview.Superview.Bounds.Width - 90;
					boolSwitch.Frame = frame;
				}
		}

		public void RowSelected()
		{
			if(show_more_cb == null)
			{
				return;
			}
			show_more_cb();
		}
	}
}
