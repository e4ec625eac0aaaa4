using iOSHost;
using LordaRel.IOSLib;
using Xunit;

namespace NavApp.Tests
{
	[Collection ("app")]
	public class MenuTests
	{
		// MENU-1: a tap on the GL menu button slides in the corner buttons, which stay until their
		// auto-hide timeout (two minutes); a second tap takes them away.
		[Fact]
		public void menu_button_opens_and_closes_the_corner_buttons ()
		{
			MenuControllerGeo1 menu = SceneController.instance.menuController;
			Host.Command ("tap 512 724");
			Host.Command ("wait 1500");
			Assert.Single (menu.buttonsTL);
			Assert.Equal (47, (int)menu.buttonsTL [0].main_mesh.layer_Frame.Y);
			Host.Command ("tap 512 724");
			Assert.Empty (menu.buttonsTL);
		}
	}
}
