/*
 * Shows the underlay settings page, where the background layer is picked from a tick group:
 * disabled, a simple globe, or one of several tile sources. Three SceneController values hold the
 * choice: showUnderlay, underlayType and underlayTileSource. set1_cur folds them into one option
 * number, and set1_changed unfolds a ticked number back into them and then calls
 * SceneController.trigger_relayer. SelectDescription turns the same values into the summary text
 * shown on the main settings page. Table layout, headers and the fallback cell work as on the
 * other settings pages, with GetCell building one cell per row.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using UIKit;
using OBLADOR;

namespace LordaRel.IOSLib
{
    public class SettingsUnderlayVC : UIViewController
    {
		UITableView tv;

		/// <summary>
		/// Every tick cell in the layer source group is handed this same list.
		/// </summary>
		public List<TickCell> set1 = new List<TickCell> ();

		/// <summary>
		/// Row count for each section. It must stay the same length as headers, because both are
		/// indexed by section.
		/// </summary>
		public List<int> structure = new List<int> {
			1,	//	Mode Banner
			6,	//	Set 1
			1	//	Misc
		};

		public List<String> headers = new List<String> {
			null,
			"Layer Source",
			"Advanced / Debug"
		};

		public SettingsUnderlayVC() : base()
		{
		}

        public override void ViewDidLoad()
		{
			base.ViewDidLoad();
			View.AddSubview(tv = new UITableView(View.Bounds) {
				AutoresizingMask = UIViewAutoresizing.FlexibleHeight | UIViewAutoresizing.FlexibleWidth,
				DataSource = new TableSource(this),
				Delegate = new TableDelegate()
			});
			SettingsLib.GoldTitle(NavigationController);
		}

		public override void ViewWillAppear(bool animated)
		{
			base.ViewWillAppear(animated);
			this.PreferredContentSize = ExtraUI.popover_size;
			Title = "Underlay Settings";
		}

		public UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath)
		{
			UITableViewCell cell = null;
			var section = indexPath.Section;
			var row = indexPath.Row;

			// Postfix decrement chain: the first test matches section 0 and the second matches
			// section 1. Any other section leaves cell null.
			if (section-- == 0)
			{
				cell = SettingsVC.mode_banner(tv);
            }
			else if (section-- == 0)
			{
				int cur = set1_cur();
				int val = 0;

				// The option numbers used by set1_cur and set1_changed follow the label order:
				// Disabled is 1, Simple Globe 2, and the tile sources 3 to 6. row and val are
				// passed by reference, and cur == val sets the tick.
				if (SettingsLib.next (ref row, cur, ref val))
					cell = TickCell.GetCell(tv).update("Disabled", "Disable underlay for improved responsiveness", val, set1, cur == val, (int obj) => set1_changed(obj));
				else if (SettingsLib.next (ref row, cur, ref val))
					cell = TickCell.GetCell(tv).update("Simple Globe", "Fast low resolution globe images", val, set1, cur == val, (int obj) => set1_changed(obj));
				else if (SettingsLib.next (ref row, cur, ref val))
					cell = TickCell.GetCell(tv).update("Google Earth", "World wide high resolution geography tiles", val, set1, cur == val, (int obj) => set1_changed(obj));
				else if (SettingsLib.next (ref row, cur, ref val))
					cell = TickCell.GetCell(tv).update("MapBox Maps", "Pain worldwide maps", val, set1, cur == val, (int obj) => set1_changed(obj));
                else if (SettingsLib.next (ref row, cur, ref val))
                    cell = TickCell.GetCell(tv).update("MapBox Satelite", "Alternative to google (if google tiles bad)", val, set1, cur == val, (int obj) => set1_changed(obj));
				else if (SettingsLib.next (ref row, cur, ref val))
					cell = TickCell.GetCell(tv).update("NZ Topographic", "New Zealand 50000:1 topo maps", val, set1, cur == val, (int obj) => set1_changed(obj));
				else if (SettingsLib.next (ref row, cur, ref val))
					cell = SelectCell.GetCell(tv).update(" + Add Other", "", "", () => add_other_selected());
            }

			return cell;
		}

		/// <summary>
		/// A hidden underlay counts as Disabled whatever its type. A simple globe gives 2. A tiled
		/// layer gives its tile source plus 2, so source 1 gives 3 and source 4 gives 6. An
		/// unrecognised type also ticks Disabled.
		/// </summary>
		int set1_cur()
		{
			if (SceneController.showUnderlay == false)
				return 1;
			else if (SceneController.underlayType == LAYER_TYPE.SIMPLE)
				return 2;
			else if (SceneController.underlayType == LAYER_TYPE.TILED)
				return SceneController.underlayTileSource + 2;
			else return 1;
        }

		/// <summary>
		/// Tiled sources other than 1 to 3 are reported as NZ Topographic. An unrecognised layer
		/// type gives "UNKNOWN".
		/// </summary>
		public static String SelectDescription()
		{
			if (SceneController.showUnderlay == false)
				return "Disabled";
			else if (SceneController.underlayType == LAYER_TYPE.SIMPLE)
				return "Simple Globe";
			else if (SceneController.underlayType == LAYER_TYPE.TILED) {
				if (SceneController.underlayTileSource == 1)
					return "Google Earth";        
				else if (SceneController.underlayTileSource == 2)
					return "Mapbox Maps";        
				else if (SceneController.underlayTileSource == 3)
					return "Mapbox Satelite";        
				else return "NZ Topographic";
            } else return "UNKNOWN";
        }

		/// <summary>
		/// Reverses set1_cur. For example, val 5 sets a tiled layer with source 3, which
		/// SelectDescription reports as Mapbox Satelite. A value below 1 leaves the settings as
		/// they were.
		/// </summary>
		void set1_changed(int val)
		{
			Log.imsg ("SET1: {0} SELECTED", val);
			if (val == 1) {
				SceneController.showUnderlay = false;
			} else if (val == 2) {
				SceneController.showUnderlay = true;
				SceneController.underlayType = LAYER_TYPE.SIMPLE;
			} else if (val > 2) {
				SceneController.showUnderlay = true;
				SceneController.underlayType = LAYER_TYPE.TILED;
				SceneController.underlayTileSource = val - 2;
			}
			// Called after every selection, including re-ticking the current option or a value
			// that changed nothing.
			SceneController.trigger_relayer ();
        }

		void foo_changed(int val)
		{
			Log.imsg ("{0} SELECTED", val);
		}

		/// <summary>
		/// Callback of the " + Add Other" row. It only writes a log line.
		/// </summary>
		void add_other_selected()
		{
			Log.imsg ("SELECTED");
		}


        class TableSource : UITableViewDataSource
        {
            SettingsUnderlayVC outer;
            public TableSource(SettingsUnderlayVC outer)
            {
                this.outer = outer;
            }

			public override nint NumberOfSections(UITableView tableView)
            {
				return outer.structure.Count;
            }

			public override nint RowsInSection(UITableView tableView, nint section)
            {
				return outer.structure [(int)section];
            }

			public override string TitleForHeader (UITableView tableView, nint section)
			{
				return outer.headers [(int)section];
			}

            public override UITableViewCell GetCell(UITableView tv, NSIndexPath indexPath)
            {
                // A null from the controller is replaced by an "Other Settings" select cell, so
                // the table always receives a cell.
                return outer.GetCell(tv, indexPath) ?? SelectCell.GetCell(tv).update("Other Settings", "", "", null);
            }
        }
		class TableDelegate : UITableViewDelegate
		{
			public TableDelegate()
			{
            }

			public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
			{
				UITableViewCell c = tableView.CellAt(indexPath);
				// Selection handling goes to SettingsLib, which receives the cell at the tapped
				// index path.
				if (SettingsLib.RowSelectApply (c))
                    return;
            }

			public override void WillDisplayHeaderView (UITableView tableView, UIView headerView, nint section)
			{
				SettingsLib.GrayHeader (headerView);
			}
		}

    }
}
