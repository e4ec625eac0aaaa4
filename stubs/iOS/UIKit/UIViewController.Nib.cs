// Part of the UIKit stand-in for UIViewController (iOS): a controller made with a nib name loads its view from that nib (see NibLoader).
using System;

namespace UIKit
{
	public partial class UIViewController
	{
		partial void host_load_nib (ref bool loaded)
		{
			if (NibName != null)
				loaded = NibLoader.load (this, NibName, NibBundle);
		}
	}
}
