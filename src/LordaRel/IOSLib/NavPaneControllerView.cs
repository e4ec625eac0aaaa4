/*
 * Keeps the NavPaneController passed to its constructor in a private field.
 */
using MonoTouch;

namespace LordaRel.IOSLib {
	public class NavPaneControllerView {
		private NavPaneController controller;

		public NavPaneControllerView(NavPaneController controller) {
			this.controller = controller;
		}	
	}

}
