// Stand-in for UIKit's UIStringAttributes (iOS): text attributes such as a navigation bar title's colour.
using System;

namespace UIKit
{
	public partial class UIStringAttributes
	{
		public UIColor ForegroundColor { get; set; }
	}
}
