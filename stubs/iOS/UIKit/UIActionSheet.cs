// Stand-in for UIKit's UIActionSheet (iOS, iPad form): a titled list of buttons over a view; tapping one raises Clicked, a tap outside is the cancel button.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	public enum UIActionSheetStyle : long { Automatic = -1, Default, BlackTranslucent, BlackOpaque }

	public partial class UIActionSheet : host_panel
	{
		readonly List<string> buttons = new List<string> ();
		readonly nint cancel = -1;
		host_overlay overlay;

		// the buttons in order: destructive, the others, cancel (not shown: a tap outside chooses it)
		public UIActionSheet (string title, NSObject del, string cancelTitle, string destroy, params string[] other)
		{
			Title = title;
			if (destroy != null)
				buttons.Add (destroy);
			if (other != null)
				foreach (var b in other)
					if (b != null)
						buttons.Add (b);
			if (cancelTitle != null) {
				cancel = buttons.Count;
				buttons.Add (cancelTitle);
			}
			BackgroundColor = UIColor.White;
		}

		public string Title { get; set; }
		public UIActionSheetStyle Style { get; set; }
		public event EventHandler<UIButtonEventArgs> Clicked;

		public void ShowInView (UIView view)
		{
			var window = host_overlay.host_window (view);
			if (window == null || overlay != null)
				return;
			const float w = 300;
			float y = 0;
			if (!string.IsNullOrEmpty (Title)) {
				AddSubview (new UILabel (new CGRect (16, 8, w - 32, 28)) { Text = Title, TextAlignment = UITextAlignment.Center, Font = UIFont.SystemFontOfSize (13) });
				y = 44;
			}
			for (int i = 0; i < buttons.Count; i++) {
				if (i == cancel)
					continue;
				int index = i;
				var b = new UIButton (UIButtonType.System) { Frame = new CGRect (0, y, w, 44) };
				b.SetTitle (buttons [i], UIControlState.Normal);
				b.TouchUpInside += (s, e) => host_click (index);
				AddSubview (b);
				y += 44;
			}
			var c = view == null ? window.Bounds : view.ConvertRectToView (view.Bounds, null);
			Frame = new CGRect (c.GetMidX () - w / 2, c.GetMidY () - y / 2, w, y);
			overlay = new host_overlay (window, () => { if (cancel >= 0) host_click ((int)cancel); });
			overlay.AddSubview (this);
			window.AddSubview (overlay);
		}

		void host_click (int index)
		{
			overlay?.RemoveFromSuperview ();
			overlay = null;
			RemoveFromSuperview ();
			foreach (var v in Subviews)
				v.RemoveFromSuperview ();
			Clicked?.Invoke (this, new UIButtonEventArgs (index));
		}
	}
}
