// Stand-in for MonoTouch.Dialog's Section: a group of rows of a dialog table.
using System.Collections.Generic;

namespace MonoTouch.Dialog
{
	public partial class Section
	{
		internal List<Element> elements = new List<Element>();

		public void Add(Element element)
		{
			elements.Add(element);
		}
	}
}
