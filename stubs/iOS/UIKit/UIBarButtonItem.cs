// Stand-in for UIKit's UIBarButtonItem (iOS): a titled item of a navigation bar; tapping its button raises Clicked.
using System;
using Foundation;

namespace UIKit
{
	public enum UIBarButtonItemStyle : long { Plain, Bordered, Done }

	public partial class UIBarButtonItem : NSObject
	{
		public UIBarButtonItem (string title, UIBarButtonItemStyle style, EventHandler handler)
		{
			Title = title;
			if (handler != null)
				Clicked += handler;
		}

		public virtual string Title { get; set; }
		public event EventHandler Clicked;

		internal void host_click () { Clicked?.Invoke (this, EventArgs.Empty); }
	}
}
