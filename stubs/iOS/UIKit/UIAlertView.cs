// Stand-in for UIKit's UIAlertView (iOS): a titled message with buttons over the key window; tapping a button raises Clicked and dismisses it.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	public partial class UIButtonEventArgs : EventArgs
	{
		public UIButtonEventArgs (nint buttonIndex) { ButtonIndex = buttonIndex; }
		public nint ButtonIndex { get; set; }
	}

	public partial class UIAlertView : host_panel
	{
		readonly List<string> buttons = new List<string> ();
		host_overlay overlay;

		public UIAlertView (string title, string message, NSObject del, string cancelButtonTitle, params string[] otherButtons)
		{
			Title = title;
			Message = message;
			if (cancelButtonTitle != null)
				buttons.Add (cancelButtonTitle);
			if (otherButtons != null)
				foreach (var b in otherButtons)
					if (b != null)
						buttons.Add (b);
			BackgroundColor = UIColor.White;
		}

		public string Title { get; set; }
		public string Message { get; set; }
		public event EventHandler<UIButtonEventArgs> Clicked;

		// title, message and the buttons (two side by side, more one under another), centred on the window
		public void Show ()
		{
			var window = host_overlay.host_window (null);
			if (window == null || overlay != null)
				return;
			const float w = 270;
			float y = 16;
			y = host_label (Title, UIFont.BoldSystemFontOfSize (17), y, w);
			y = host_label (Message, UIFont.SystemFontOfSize (13), y, w) + 8;
			bool side = buttons.Count == 2;
			for (int i = 0; i < buttons.Count; i++) {
				int index = i;
				var b = new UIButton (UIButtonType.System);
				b.Frame = side ? new CGRect (i * w / 2, y, w / 2, 44) : new CGRect (0, y + i * 44, w, 44);
				b.SetTitle (buttons [i], UIControlState.Normal);
				b.TouchUpInside += (s, e) => host_click (index);
				AddSubview (b);
			}
			y += (side ? 1 : buttons.Count) * 44;
			var wb = window.Bounds;
			Frame = new CGRect ((wb.Width - w) / 2, (wb.Height - y) / 2, w, y);
			AutoresizingMask = UIViewAutoresizing.FlexibleMargins;
			overlay = new host_overlay (window, null);
			overlay.AddSubview (this);
			window.AddSubview (overlay);
		}

		float host_label (string text, UIFont font, float y, float w)
		{
			if (string.IsNullOrEmpty (text))
				return y;
			float h = (float)(font.LineHeight * Math.Max (1, Math.Ceiling (text.Length * font.PointSize * 0.5 / (w - 32))));
			AddSubview (new UILabel (new CGRect (16, y, w - 32, h)) { Text = text, Font = font, TextAlignment = UITextAlignment.Center });
			return y + h + 4;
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
