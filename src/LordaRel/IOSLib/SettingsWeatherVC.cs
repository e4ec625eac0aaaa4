/*
 * Shows a grouped settings table. The structure list gives the row count for each section and
 * headers gives the section titles. TableSource reads both lists and asks the controller for each
 * cell, substituting an "Other Settings" select cell wherever the controller returns none. Header
 * styling and row taps go through SettingsLib.
 */
using System;
using System.Collections.Generic;
using UIKit;
using MonoTouch.Dialog;
using Foundation;
using CoreGraphics;
using OBLADOR;

namespace LordaRel.IOSLib
{
	public class SettingsWeatherVC : UIViewController
	{
		UITableView tv;

		/// <summary>
		/// Each entry is one section and its value is that section's row count. Headers is indexed
		/// by the same section, so both lists must stay the same length.
		/// </summary>
		public List<int> structure = new List<int>(){
			1, // Navigate Settings ?
			1, // Debug and Advanced
		};
		public List<string> headers = new List<string>(){
			null, // blanket settings
			"Advanced / Debug"
		};

		public SettingsWeatherVC()
		{
		}

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			// This local shadows the field, which is only assigned once setup is done.
			var tv = new UITableView( this.View.Bounds );
			tv.AutoresizingMask = UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleHeight;
			tv.DataSource = new TableSource(this);
			tv.Delegate = new TableDelegate();
			this.View.AddSubview(tv);

			SettingsLib.GoldTitle(this.NavigationController);

			this.tv = tv;
		}

		public override void ViewWillAppear(bool animated)
		{
			base.ViewWillAppear(animated);

			// The popover size and title are set on every appearance, not just once at load.
			this.PreferredContentSize = ExtraUI.popover_size;
			this.Title = "Weather Settings";
		}

		public UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath)
		{
			UITableViewCell cell = null;
			
			var section = indexPath.Section;
			
			// Each test compares and then decrements, so the chain matches sections 0, 1 and so on
			// in order. Section 1 row 0 produces no cell, which makes the data source use its
			// fallback.
			if (section-- == 0)
			{
				cell = InfoCell.GetCell(tv).update("You are editing the settings for the 'Navigate' mode", "");
			}
			
			else if (section-- == 0)
			{
				if (indexPath.Row == 0)
				{
				}
			}
			
			return cell;
		}
		
		public static string SelectDescription()
		{
			return "WEATHER??";
		}

		class TableSource : UITableViewDataSource
		{
			SettingsWeatherVC outer;
			public TableSource(SettingsWeatherVC outer)
			{
				this.outer = outer;
			}

			public override nint NumberOfSections(UITableView tableView)
			{ 
				return outer.structure.Count;
			}

			public override nint RowsInSection(UITableView tableView, nint section)
			{ 
				return outer.structure[(int)section];
			}
			
			public override string TitleForHeader(UITableView tableView, nint section)
			{ 
				return outer.headers[(int)section];
			}

			public override UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath)
			{
				UITableViewCell cell = outer.GetCell(tv, indexPath);
				// Any section or row the controller does not build becomes a generic "Other
				// Settings" row.
				if (cell == null)
				{
					cell = SelectCell.GetCell(tv).update(
						"Other Settings",
						"",
						"",
						null
					);
				}
				return cell;
			}
		}
		
		class TableDelegate : UITableViewDelegate
		{
			public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
			{
				UITableViewCell cell = tableView.CellAt(indexPath);
				// SettingsLib gets the tapped cell first. The method returns either way.
				if (SettingsLib.RowSelectApply(cell))
				{
					return;
				}
			}
			
			public override void WillDisplayHeaderView(UITableView tableView, UIView headerView, nint section)
			{
				SettingsLib.GrayHeader(headerView);
			}
		}

	}




}
