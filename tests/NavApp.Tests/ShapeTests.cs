using System.Linq;
using iOSHost;
using LordaRel.IOSLib;
using Xunit;

namespace NavApp.Tests
{
	// The screens that the start command reaches by shapes and slides.
	[Collection ("app")]
	public class ShapeTests
	{
		// two fingers through a handful of points
		internal const string C = "drag 618 278 512 234 406 278 362 384 406 490 512 534 618 490 2";
		internal const string V = "drag 437 234 512 534 587 234 2";

		// A two-finger C opens the activities panel, and its Settings row the settings hub.
		[Fact]
		public void a_c_opens_the_activities_panel_and_its_settings_row_the_hub ()
		{
			Host.Command (C);
			Host.Command ("wait 800");
			Assert.Contains ("UIButton (10,266,145,36) \"Settings\"", Host.Command ("views"));
			Host.Command ("tap 80 284");
			Host.Command ("wait 800");
			string hub = Host.Command ("views");
			Host.Command ("tap 900 20");
			Assert.Contains ("\"Underlay\"", hub);
			Assert.Contains ("\"UI Options\"", hub);
		}

		// A V switches the scene from the globe to the flat map and back.
		[Fact]
		public void a_v_switches_between_globe_and_flat ()
		{
			var before = SceneController.screen_projection;
			Host.Command (V);
			Host.Command ("wait 500");
			var after = SceneController.screen_projection;
			Host.Command (V);
			Host.Command ("wait 500");
			Assert.Equal (SCREEN_PROJECTION.SPHERICAL, before);
			Assert.Equal (SCREEN_PROJECTION.MERCATOR, after);
			Assert.Equal (before, SceneController.screen_projection);
		}

		// A slide of the menu button after a rest picks the weather band, which shows
		// the timescale strip; paged to its close button, a tap there closes it and the overlay, and the
		// next slide shows them again, the menu button resting on the screen above the strip, with the
		// first weather image gone.
		[Fact]
		public void a_rested_slide_picks_the_weather_and_the_strips_button_closes_it ()
		{
			MButton button = SceneController.instance.menuController.menuButton;
			Host.Command ("drag 512 724 512 594 hold 300");
			Assert.True (SceneController.showOverlay);
			Assert.Equal (LAYER_TYPE.WEATHER, SceneController.overlayType);
			Assert.NotNull (SceneVC.scrollView);
			Host.Command ("drag 1000 718 24 718");
			Host.Command ("tap 50 718");
			Assert.False (SceneController.showOverlay);
			Assert.Null (SceneVC.scrollView);
			Host.Command ("wait 800");
			Host.Command ("drag 512 724 512 594 hold 300");
			Host.Command ("wait 800");
			double y = button.main_mesh.layer_Position.Y;
			bool shown = SceneController.showOverlay && SceneVC.scrollView != null;
			int overlays = 0;
			NavTests.main (() => overlays = SceneController.instance.view.over_layer.overlay_drawables ().Count (m => m.type == MeshType.OVERLAY));
			Host.Command ("drag 1000 718 24 718");
			Host.Command ("tap 50 718");
			Assert.True (shown);
			Assert.Equal (1, overlays);
			Assert.InRange (y, 600, 650);
		}
	}
}
