using iOSHost;
using LordaRel.IOSLib;
using Xunit;

namespace NavApp.Tests
{
	[Collection ("app")]
	public class MenuTests
	{
		// A tap on the GL menu button slides in the corner buttons, which stay until their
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

		// After the corner menu has closed and opened again, the edit button (tied to the
		// chart's corner on the globe, here brought to the centre) opens the chart menu, and the button of
		// the first opening has gone.
		[Fact]
		public void the_edit_button_opens_the_chart_menu_after_the_menu_reopens ()
		{
			MenuControllerGeo1 menu = SceneController.instance.menuController;
			Host.Command ("tap 512 724");
			Host.Command ("wait 1500");
			MButton first = menu.buttonChart;
			Host.Command ("tap 512 724");
			Host.Command ("wait 800");
			Host.Command ("tap 512 724");
			Host.Command ("wait 1500");
			NavTests.main (() => TouchMove.set_viewport_ll (menu.buttonChart.world_loc));
			Host.Command ("wait 500");	// a frame drawn from there
			Host.Command ("tap 512 384");
			bool shown = ExtraUI.actionView4 != null;
			NavTests.main (() => ExtraUI.instance.hide_chart_menu ());
			Host.Command ("tap 512 724");
			Assert.True (shown);
			Assert.Null (first.superview);
		}
	}
}
