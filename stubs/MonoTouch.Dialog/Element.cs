// Stand-in for MonoTouch.Dialog's Element: one row of a dialog table.
namespace MonoTouch.Dialog
{
	public partial class Element
	{
		internal string caption;

		public Element(string caption)
		{
			this.caption = caption;
		}
	}
}
