// Stand-in for UIKit's UIButton (iOS): button types, titles, title colours, images and background images per state; a tap raises TouchUpInside.
using System;
using System.Collections.Generic;
using CoreGraphics;

namespace UIKit
{
	public enum UIButtonType : long { Custom, System, DetailDisclosure, InfoLight, InfoDark, ContactAdd, RoundedRect = System }

	public partial class UIButton : UIControl
	{
		readonly Dictionary<UIControlState, string> titles = new Dictionary<UIControlState, string> ();
		readonly Dictionary<UIControlState, UIColor> title_colors = new Dictionary<UIControlState, UIColor> ();
		readonly Dictionary<UIControlState, UIImage> images = new Dictionary<UIControlState, UIImage> ();
		readonly Dictionary<UIControlState, UIImage> backgrounds = new Dictionary<UIControlState, UIImage> ();

		public UIButton () { }
		public UIButton (CGRect frame) : base (frame) { }
		public UIButton (IntPtr handle) : base (handle) { }
		public UIButton (UIButtonType type) { }

		public virtual UIFont Font { get; set; } = UIFont.SystemFontOfSize (15);
		public virtual bool ShowsTouchWhenHighlighted { get; set; }

		public void SetTitle (string title, UIControlState forState) { titles [forState] = title; }
		public void SetTitleColor (UIColor color, UIControlState forState) { title_colors [forState] = color; }
		public void SetImage (UIImage image, UIControlState forState) { images [forState] = image; }
		public void SetBackgroundImage (UIImage image, UIControlState forState) { backgrounds [forState] = image; }

		// a state with nothing of its own shows what the normal state has
		static T for_state<T> (Dictionary<UIControlState, T> d, UIControlState s) where T : class
		{
			return d.TryGetValue (s, out var v) && v != null ? v : d.TryGetValue (UIControlState.Normal, out v) ? v : null;
		}

		public string CurrentTitle { get { return for_state (titles, State); } }

		public override string host_describe ()
		{
			var s = CurrentTitle != null ? "\"" + CurrentTitle + "\"" : for_state (images, State) != null ? "[image]" : "";
			if (!Enabled) s += " disabled";
			if (Selected) s += " selected";
			return s.Trim ();
		}
	}
}
