// Stand-in for MonoTouch.Dialog's StyledStringElement: a text row with its own colours.
using UIKit;

namespace MonoTouch.Dialog
{
	public partial class StyledStringElement : Element
	{
		public StyledStringElement(string caption) : base(caption)
		{
		}

		public UIColor TextColor { get; set; }
		public UIColor BackgroundColor { get; set; }
	}
}
