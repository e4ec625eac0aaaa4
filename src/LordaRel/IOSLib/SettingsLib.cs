/*
 * Static helpers for settings tables: they pass a row tap to the matching cell type, count down
 * rows, and style navigation bars and section headers.
 */
using UIKit;
using CoreGraphics;

namespace LordaRel.IOSLib
{
	public class SettingsLib
	{
		public SettingsLib()
		{
		}
		/// <summary>
		/// Tries BoolCell, SelectCell, TickCell and ActionCell in turn; any other cell, or null,
		/// returns false so the caller can handle the tap.
		/// </summary>
		public static bool RowSelectApply(UITableViewCell cell)
		{
			BoolCell bool_cell = cell as BoolCell;
			if(bool_cell != null)
			{
				bool_cell.RowSelected();
				return true;
			}

			SelectCell select_cell = cell as SelectCell;
			if(select_cell != null)
			{
				select_cell.RowSelected();
				return true;
			}

			TickCell tick_cell = cell as TickCell;
			if(tick_cell != null)
			{
				tick_cell.RowSelected();
				return true;
			}

			ActionCell action_cell = cell as ActionCell;
			if(action_cell != null)
			{
				action_cell.RowSelected();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true only on the call that finds row at 0. Starting from row 2, the third call
		/// returns true, leaving row at -1 and item raised by 3.
		/// </summary>
		public static bool next(ref int row, int cur, ref int item)
		{
			bool ret = (row == 0);
			row--;
			item++;
			return ret;
		}

		public static void GoldTitle(UINavigationController nc)
		{
			nc.NavigationBar.BarStyle = UIBarStyle.Black;
			nc.NavigationBar.BarTintColor = UIColor.FromRGBA(242,187,102,255);
			nc.NavigationBar.Translucent = false;
			nc.NavigationBar.TitleTextAttributes = new UIStringAttributes { ForegroundColor = UIColor.Black };
		}
		
		public static void GrayHeader(UIView headerView)
		{
			headerView.TintColor = UIColor.FromRGBA(0,0,0,0.5f);
			// The header must be a UITableViewHeaderFooterView; otherwise dummy is null and
			// reading its TextLabel throws.
			UITableViewHeaderFooterView dummy = headerView as UITableViewHeaderFooterView;
			dummy.TextLabel.TextColor = UIColor.White;
		}

		public static void ColoredTitle(UINavigationController nc, UIColor col)
		{
			nc.NavigationBar.BarStyle = UIBarStyle.Black;
			nc.NavigationBar.BarTintColor = col;
			nc.NavigationBar.Translucent = false;
			nc.NavigationBar.TitleTextAttributes = new UIStringAttributes { ForegroundColor = UIColor.Black };
		}

	}
}
