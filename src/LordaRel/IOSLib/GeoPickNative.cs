/*
 * Builds and tears down the UIKit chrome shown over the map while tiles are picked.
 * show_selection_mode frames the host view in orange bars. It also adds a centred, rounded,
 * translucent panel holding a title, the total cache size, Size and Files readouts and two
 * buttons, and tracks each top-level view it adds in edit_mode_ui. hide_selection_mode removes
 * those views and forgets the readout labels. update_sizes writes into the labels, so it can run
 * only between a show and the next hide.
 */
using System;
using System.Collections.Generic;
using UIKit;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

using OBLADOR;
using FenneRo;

namespace LordaRel.IOSLib
{
	public class GeoPickNative
	{
		private GeoPickController controller;

		/// <summary>
		/// Only the views added straight to the host are listed; the labels and buttons inside the
		/// panel leave with the panel.
		/// </summary>
		public List<UIView> edit_mode_ui = new List<UIView>();
		private UILabel size_label = null;
		private UILabel files_label = null;

		public GeoPickNative(GeoPickController controller) {
			this.controller = controller;
		}

		/// <summary>
		/// Sizes everything from sv's frame at call time; the autoresizing masks keep the bars
		/// pinned to their edges when the host resizes.
		/// </summary>
		public void show_selection_mode(UIView sv) {
			// b is the layout unit in points: the side and bottom bars are 10 thick, the top bar
			// is 20, and the panel sits 30 down and is 60 tall.
			int b = 10;
			// Integer 0–255 components here; the panel below uses the float overload for the same
			// orange at 0.8 alpha.
			UIColor c = UIColor.FromRGBA (251, 185, 23, 255);

			UIView l = new UIView ();
			l.AutoresizingMask = UIViewAutoresizing.FlexibleHeight | UIViewAutoresizing.FlexibleRightMargin;
			l.BackgroundColor = c;
			l.Frame = new CGRect (0, 0, b, sv.Frame.Height);
			edit_mode_ui.Add (l);
			sv.AddSubview (l);

			l = new UIView ();
			l.AutoresizingMask = UIViewAutoresizing.FlexibleHeight | UIViewAutoresizing.FlexibleLeftMargin;
			l.BackgroundColor = c;
			l.Frame = new CGRect (sv.Frame.Width - b, 0, b, sv.Frame.Height);
			edit_mode_ui.Add (l);
			sv.AddSubview (l);


			l = new UIView ();
			l.AutoresizingMask = UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleBottomMargin;
			l.BackgroundColor = c;
			l.Frame = new CGRect (0, 0, sv.Frame.Width, b*2);
			edit_mode_ui.Add (l);
			sv.AddSubview (l);

			l = new UIView ();
			l.AutoresizingMask = UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleTopMargin;
			l.BackgroundColor = c;
			l.Frame = new CGRect (0, sv.Frame.Height - b, sv.Frame.Width, b);
			edit_mode_ui.Add (l);
			sv.AddSubview (l);

			// Panel width grows with the host's width plus height; for example, a 1024 × 768 view
			// gives (1024 + 768) × 0.32 ≈ 573 points, centred horizontally.
			nfloat w = (sv.Frame.Width + sv.Frame.Height) * 0.32f;
			l = new UIView ();
			l.AutoresizingMask = UIViewAutoresizing.FlexibleLeftMargin | UIViewAutoresizing.FlexibleRightMargin | UIViewAutoresizing.FlexibleBottomMargin;
			l.BackgroundColor = UIColor.FromRGBA (251f / 255f, 185f / 255f, 23f / 255f, 0.8f);
			l.Frame = new CGRect ((sv.Frame.Width - w) / 2, b*3, w, b*6);
			l.Layer.CornerRadius = 8;
			edit_mode_ui.Add (l);
			sv.AddSubview (l);
			UIView v = l;

			UILabel ll = new UILabel();
			ll.Font = UIFont.SystemFontOfSize (19);
			ll.TextColor = UIColor.White;
			ll.Text = "Select level 8 chunks:";
			ll.Frame = new CGRect(10, 6, 300, 20);
			v.AddSubviews (ll);

			// Whole-cache total for source 1, read once when the panel is built and not refreshed
			// by update_sizes.
			GeoTileCache.index_size cache_size = GeoTileCache.get_global_index_size (1);

			ll = new UILabel();
			ll.Font = UIFont.SystemFontOfSize (14);
			ll.TextColor = UIColor.White;
			ll.Text = "Total cached: " + clib.format_mb (cache_size.bytes).ToString();
			ll.Frame = new CGRect(10, 32, 300, 20);
			v.AddSubviews (ll);

			// off shifts both readout columns 20 points left, putting the captions at x 220 and
			// the values at x 260.
			int off = -20;
			ll = new UILabel();
			ll.TextColor = UIColor.White;
			ll.Font = UIFont.SystemFontOfSize (14);
			ll.Text = "Size";
			ll.Frame = new CGRect(240 + off, 8, 200, 20);
			v.AddSubviews (ll);

			ll = new UILabel();
			ll.TextColor = UIColor.White;
			ll.Font = UIFont.SystemFontOfSize (14);
			ll.Text = "0";
			ll.Frame = new CGRect(280 + off, 8, 200, 20);
			v.AddSubviews (ll);
			// Kept so that update_sizes can replace the placeholder "0".
			this.size_label = ll;


			ll = new UILabel();
			ll.Font = UIFont.SystemFontOfSize (14);
			ll.TextColor = UIColor.White;
			ll.Text = "Files";
			ll.Frame = new CGRect(240 + off, 30, 200, 20);
			v.AddSubviews (ll);

			ll = new UILabel();
			ll.Font = UIFont.SystemFontOfSize (14);
			ll.TextColor = UIColor.White;
			ll.Text = "0";
			ll.Frame = new CGRect(280 + off, 30, 200, 20);
			v.AddSubviews (ll);

			this.files_label = ll;


			// The buttons sit at fixed x positions 382 and 482 and are 80 wide, so they fit fully
			// only in a panel at least 562 points wide, like the 573 in the example above.
			UIButton bb = new UIButton (UIButtonType.System);
			bb.SetTitleColor (UIColor.White, UIControlState.Normal);
			bb.SetTitle ("Share", UIControlState.Normal);
			bb.Frame = new CGRect (382, 10, 80, 40);
			bb.Layer.BorderColor = UIColor.FromRGBA (1, 1, 1, 0.6f).CGColor;
			bb.Layer.BorderWidth = 2;
			bb.Layer.CornerRadius = 7;
			bb.TouchUpInside += (object o, EventArgs e) => {
				UIAlertView alert = new UIAlertView ("Not quite complete", "You left NZ before I could finish this!", null, "OK");
				alert.Show ();
				return;
			};

			v.AddSubviews (bb);

			bb = new UIButton (UIButtonType.System);
			bb.SetTitleColor (UIColor.White, UIControlState.Normal);
			bb.SetTitle ("Delete", UIControlState.Normal);
			bb.Frame = new CGRect (482, 10, 80, 40);
			bb.Layer.BorderColor = UIColor.FromRGBA (1, 1, 1, 0.6f).CGColor;
			bb.Layer.BorderWidth = 2;
			bb.Layer.CornerRadius = 7;
			bb.Layer.BackgroundColor = UIColor.FromRGBA (1, 0, 0, 0.6f).CGColor;
			bb.TouchUpInside += (object o, EventArgs e) => {
				UIAlertView alert = new UIAlertView ("Not quite complete", "You left NZ before I could finish this!", null, "OK");
				alert.Show ();
				return;
			};
			v.AddSubviews (bb);
		}

		/// <summary>
		/// Removes each tracked view and empties the list, so a later show starts from nothing; the
		/// label references are dropped as well.
		/// </summary>
		public void hide_selection_mode() {
			foreach (UIView v in edit_mode_ui) {
				v.RemoveFromSuperview ();
			}
			edit_mode_ui.Clear ();
			size_label = null;
			files_label = null;
		}

		/// <summary>
		/// Bytes are shown through clib.format_mb, and files as a plain count.
		/// </summary>
		public void update_sizes(ulong bytes, ulong files) {
			files_label.Text = files.ToString ();
			size_label.Text = clib.format_mb (bytes).ToString();
		}
	}
}
