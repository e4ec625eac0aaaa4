/*
 * Builds and runs an on-screen menu for a map scene. A persistent menu button, created 100 ms
 * after construction, toggles a set of corner buttons. Each corner button flips a piece of scene
 * state and refreshes its own highlight. A vertical swipe on the menu button picks one of four
 * overlay commands by finger position. The corner buttons slide in and out with a delay staggered
 * by height. A repeating timeout hides them unless one is still handling a gesture. Corner buttons
 * live in four lists plus static fields, and the update methods use those fields to sync
 * highlights with outside state.
 */
using System;
using System.Linq;
using LordaRel.IOSLib;
using System.Collections.Generic;
using OpenTK;
using System.Drawing;
using CoreGraphics;

namespace LordaRel.IOSLib
{
	public class MenuControllerGeo1
	{
		/// <summary>
		/// Set by the constructor so other code can reach the latest controller; a second
		/// construction replaces it.
		/// </summary>
		public static MenuControllerGeo1 instance;
		SceneController sceneController;
		public MenuControllerGeo1Native native;

		/// <summary>
		/// Kept static so the update methods can refresh highlights whenever they are called; each
		/// method returns early while its field is null.
		/// </summary>
		private static MButton staticGpsButton = null;
		private static MButton staticCalipersButton = null;
		private static MButton staticInfoButton = null;
		private static MButton staticHDButton = null;
		private static MButton staticDeletionButton = null;

		public MButton buttonChart;
		/// <summary>
		/// Last corner or chart button tapped; reset passes the comparison with it to the slide-out
		/// helpers.
		/// </summary>
		public MButton wasPressed;
		public MButton menuButton;
		public List<MButton> buttonsTL = new List<MButton>();
		public List<MButton> buttonsTR = new List<MButton>();
		public List<MButton> buttonsBL = new List<MButton>();
		public List<MButton> buttonsBR = new List<MButton>();

		public int inset = 25;
		public int sz = 44;
		/// <summary>
		/// Timeouts are in milliseconds as passed to reset_timer: 120000 before hiding, and 60000
		/// for each extension while a gesture is active.
		/// </summary>
		public int TIMEOUT_HIDE = 10000 * 12;
		public int TIMEOUT_EXTEND = 10000 * 6;

		/// <summary>
		/// Vertical range, in the same units as button y values, that wave_delay maps onto
		/// 0..ani_wave seconds.
		/// </summary>
		private float top_y;
		private float bot_y;
		private float ani_wave;

		// constructor
		public MenuControllerGeo1(SceneController sceneController)
		{
			// link singleton to this instance
			this.sceneController = sceneController;
			instance = this;
			native = new MenuControllerGeo1Native(this);

			// delay setup until everything's loaded
            MTimer.Delay(100, () => {
            	// Deferred so the scene view and its hud layer exist before the menu button is
            	// added to them.
            	this.button_state_init();
			});
		}

		/// <summary>
		/// Bounds scaled by ScreenScale, used by reset; ScreenNewSize returns the unscaled bounds
		/// that SetupViews uses for placement.
		/// </summary>
		public Vector2 ScreenSize() { return new Vector2( (float)SceneVC.instance.View.Bounds.Size.Width,
				(float)SceneVC.instance.View.Bounds.Size.Height ) * SceneController.ScreenScale; }
		public Vector2 ScreenNewSize() { return new Vector2( (float)SceneVC.instance.View.Bounds.Size.Width,
				(float)SceneVC.instance.View.Bounds.Size.Height); }

		// setup view
		public void SetupViews()
		{
			float screenScale = SceneController.ScreenScale;
			var scene = SceneController.instance.view;
			var modals = SceneController.instance.view;
			var s = ScreenNewSize();

			// The chart button pops in with its own animation rather than a corner slide, and
			// reset shrinks it away separately.
			buttonChart = new MButton( true );
			buttonChart.foreground_images( "edit.png", null, 0.7f, 0f );
			buttonChart.background_image( "menu_blank.png" );
			buttonChart.scene_update();
			buttonChart.TouchUpInside = (MButton o) => { this.wasPressed = o;
				this.reset_timer( TIMEOUT_HIDE );
				ExtraUI.instance.show_chart_menu();
			};
			buttonChart.AnimatePopIn( buttonChart.main_mesh, "btnCh", 1f, null );
			scene.AddSubview( buttonChart );

			this.top_y = 22 + this.inset + ( this.sz + this.inset ) * 0; // hack
			// With an 800-high view: top_y = 22+25 = 47 and bot_y = 800-69 = 731.
			this.bot_y = s.Y - ( this.sz + this.inset );
			this.ani_wave = 0.4f;  // in seconds, from top to bottom of screen

			var y = 0f;
			int i = 0;

			// Old buttons are detached and the lists cleared first, so a repeated call does not
			// stack duplicates; toggleMenu treats a non-empty buttonsTL as "menu showing".
			foreach(var bt in buttonsTL) { bt.RemoveFromSuperview(); }
			foreach(var bt in buttonsTR) { bt.RemoveFromSuperview(); }
			foreach(var bt in buttonsBL) { bt.RemoveFromSuperview(); }
			foreach(var bt in buttonsBR) { bt.RemoveFromSuperview(); }
			buttonsTL.Clear();
			buttonsTR.Clear();
			buttonsBL.Clear();
			buttonsBR.Clear();

			staticGpsButton = null;
			staticCalipersButton = null;
			staticInfoButton = null;
			staticHDButton = null;
			staticDeletionButton = null;

			// GPS tracking button

			i = 0;
			MButton btn = new MButton( new CGRect( 0, 0, this.sz, this.sz ) );
			staticGpsButton = btn;
			btn.foreground_images( "TrackingDisabled.png", "TrackingActive.png" );
			btn.background_images( "menu_blank_plain.png", "menu_blank_blue.png" );
			btn.scene_update();
			// Runs after staticGpsButton is assigned, so the new button starts with the current
			// GPS highlight.
			updateGpsButton();
			btn.TouchUpInside = (MButton btn2) => { this.wasPressed = btn2;
				this.reset_timer( TIMEOUT_HIDE );
				SceneController.instance.toggle_gps();
				updateGpsButton();
			};
			btn.main_mesh.align_mask = GLMesh.AlignMaskTop | GLMesh.AlignMaskLeft;
			// Top rows start 22 below the inset and step by sz+inset (69) per row; i resets per
			// corner to count rows within that corner.
			y = 22 + this.inset + ( this.sz + this.inset ) * i;
			i++;
			// Centre x slides from -22, just off the left edge, to inset+sz/2 = 47; y and the
			// delay use the top edge, and the half size is added to get the centre.
			btn.AnimateSlideIn( -this.sz + this.sz/2, this.inset + this.sz/2, y + this.sz/2, this.wave_delay( y ), null );
			modals.AddSubview( btn );
			buttonsTL.Add( btn );

			// Offline Mode button

			i = 0;
			btn = new MButton( new CGRect( 0, 0, this.sz, this.sz ) );
			btn.foreground_images( "earth.png", "earth_nosel.png" );
			btn.background_images( "menu_blank_plain.png", "menu_blank_blue.png" );
			btn.scene_update();
			// This button keeps no static field, so only its own handler re-syncs its texture
			// after toggling.
			btn.switch_tex( SceneController.offline_mode );
			btn.TouchUpInside = (MButton btn2) => { this.wasPressed = btn2;
				this.reset_timer( TIMEOUT_HIDE );
				SceneController.toggle_online();
				btn2.switch_tex( SceneController.offline_mode );
			};
			btn.main_mesh.align_mask = GLMesh.AlignMaskTop | GLMesh.AlignMaskRight;
			y = 22 + this.inset + ( this.sz + this.inset ) * i;
			i++;
			// Mirrors the left side: centre x moves from s.X+22 off the right edge to s.X-47.
			btn.AnimateSlideIn( s.X + this.sz/2, s.X+this.sz/2 - (this.sz + this.inset), y + this.sz/2, this.wave_delay( y ), null );
			modals.AddSubview( btn );
			buttonsTR.Add( btn );

			// Calipers button

			i = 1;
			btn = new MButton( new CGRect( 0, 0, this.sz, this.sz ) );
			staticCalipersButton = btn;
			btn.foreground_images( "Calipers.png", "calipers_sel.png", 0.9f, 0.9f );
			btn.scene_update();
			updateCalipersButton();
			btn.TouchUpInside = (MButton btn2) => { this.wasPressed = btn2;
				this.reset_timer( TIMEOUT_HIDE );
				TouchSelect.instance.toggle_calipers();
				updateCalipersButton();
			};
			btn.main_mesh.align_mask = GLMesh.AlignMaskLeft | GLMesh.AlignMaskBottom;
			// Bottom rows count upward from i = 1: y = s.Y - 69 for the first, s.Y - 138 for the
			// second, and so on.
			y = s.Y - ( this.sz + this.inset ) * i;
			i++;
			// Bottom buttons get the shortest delays. With the 800-high example, y = 731 gives 0 s
			// and y = 662 gives about 0.04 s.
			btn.AnimateSlideIn( -this.sz + this.sz/2, this.inset + this.sz/2, y + this.sz/2, this.wave_delay( y ), null );
			modals.AddSubview( btn );
			buttonsBL.Add( btn );

			// Info overlay button

			i = 1;
			btn = new MButton( new CGRect( 0, 0, this.sz, this.sz ) );
			staticInfoButton = btn;
			btn.foreground_images( "questionmark.png", "questionmark_sel.png", 0.65f, 0.65f );
			btn.scene_update();
			btn.TouchUpInside = (MButton btn2) => { this.wasPressed = btn2;
				this.reset_timer( TIMEOUT_HIDE );
				ExtraUI.instance.show_tileset_info( true );
				updateInfoButton();
			};
			btn.main_mesh.align_mask = GLMesh.AlignMaskRight | GLMesh.AlignMaskBottom;
			y = s.Y - ( this.sz + this.inset ) * i;
			i++;
			btn.AnimateSlideIn( s.X + this.sz/2, s.X+this.sz/2 - (this.sz + this.inset), y + this.sz/2, this.wave_delay( y ), null );
			modals.AddSubview( btn );
			buttonsBR.Add( btn );

			// Selection Mode button

			btn = new MButton( new CGRect( 0, 0, this.sz, this.sz ) );
			staticDeletionButton = btn;
			btn.foreground_images( "checkmark.png", "checkmark_sel.png", 0.7f, 0.7f );
			btn.scene_update();
			updateDeletionButton();
			btn.TouchUpInside = (MButton btn2) => { this.wasPressed = btn2;
				this.reset_timer( TIMEOUT_HIDE );
				GeoPickController.UpdateView();
				ExtraUI.instance.toggle_selection_mode( true );
				updateDeletionButton();
			};
			btn.main_mesh.align_mask = GLMesh.AlignMaskRight | GLMesh.AlignMaskBottom;
			// i continues from the info button, so this is the second bottom-right row at s.Y -
			// 138.
			y = s.Y - ( this.sz + this.inset ) * i;
			i++;
			btn.AnimateSlideIn( s.X + this.sz/2, s.X+this.sz/2 - (this.sz + this.inset), y + this.sz/2, this.wave_delay( y ), null );
			modals.AddSubview( btn );
			buttonsBR.Add( btn );

			// Text Overlay button

			btn = new MButton( new CGRect( 0, 0, this.sz, this.sz ) );
			btn.foreground_images( "ii.png", "ii_sel.png", 0.65f, 0.65f );
			btn.scene_update();
			btn.switch_tex( SceneController.show_tilespec );
			btn.TouchUpInside = (MButton btn2) => { this.wasPressed = btn2;
				this.reset_timer( TIMEOUT_HIDE );
				SceneController.toggle_info();
				btn2.switch_tex( SceneController.show_tilespec );
			};
			btn.main_mesh.align_mask = GLMesh.AlignMaskRight | GLMesh.AlignMaskBottom;
			// Third bottom-right row at s.Y - 207, delayed about (138/684)*0.4 ≈ 0.08 s in the
			// 800-high example.
			y = s.Y - ( this.sz + this.inset ) * i;
			i++;
			btn.AnimateSlideIn( s.X + this.sz/2, s.X+this.sz/2 - (this.sz + this.inset), y + this.sz/2, this.wave_delay( y ), null );
			modals.AddSubview( btn );
			buttonsBR.Add( btn );

			// start the timer

			this.reset_timer( TIMEOUT_HIDE );
		}

		public void updateGpsButton()
		{
			if( staticGpsButton == null ) { return; }
			// Highlighted while GPS is enabled.
			staticGpsButton.switch_tex( SceneController.gps_disabled == false );
		}

		public void updateCalipersButton()
		{
			if( staticCalipersButton == null ) { return; }
			staticCalipersButton.switch_tex( TouchSelect.select_mode == SelectType.Calipers );
		}

		public void updateInfoButton()
		{
			if( staticInfoButton == null ) { return; }
			staticInfoButton.switch_tex( TilesetInfoVC.showing );
		}

		public void updateHDButton()
		{
			if( staticHDButton == null ) { return; }
			staticHDButton.switch_tex( SceneController.retile_more );
		}

		public void updateDeletionButton()
		{
			if( staticDeletionButton == null ) { return; }
			staticDeletionButton.switch_tex( SceneController.selection_mode );
		}

		/// <summary>
		/// Returns ani_wave when y equals top_y and 0 when y equals bot_y, so lower buttons move
		/// first. Example: bot_y 731, top_y 47, y 389 gives (342/684)*0.4 = 0.2 s.
		/// </summary>
		public float wave_delay( float y )
		{
			var r = (( this.bot_y - y ) / ( this.bot_y - this.top_y )) * this.ani_wave;
			return r;
		}

		public float wave_delay_inv( float y )
		{
			// Complement of wave_delay: 0 s at top_y and ani_wave at bot_y.
			var r = ( 1.0f - ( this.bot_y - y ) / ( this.bot_y - this.top_y )) * this.ani_wave;
			return r;
		}

		// handle timeout

		public void reset_timer( int ms )
		{
			// The timeout is keyed by the name "hide_menu" on this object. When it fires, it
			// either re-arms itself for TIMEOUT_EXTEND or hides the menu.
			AnimationExtensions.setTimeout (this, "hide_menu", () => {
				if( this.menu_active() ) {
					this.reset_timer( TIMEOUT_EXTEND );
				} else {
					hideMenuNow();
				}
			}, ms );
		}

		public void hideMenuNow()
		{
			// Hiding is done by reset, which animates every corner button away and empties the
			// lists.
			reset ();
		}

		private bool menu_active()
		{
			// Any corner button still inside a gesture keeps the menu open; one such button is
			// enough.
			foreach( var x in this.buttonsTL ) { if( x.gesture_active == true ) { return true; } }
			foreach( var x in this.buttonsTR ) { if( x.gesture_active == true ) { return true; } }
			foreach( var x in this.buttonsBL ) { if( x.gesture_active == true ) { return true; } }
			foreach( var x in this.buttonsBR ) { if( x.gesture_active == true ) { return true; } }
			return false;
		}

		// remove the others
		public void reset()
		{
			// Uses the scaled ScreenSize, unlike SetupViews, which uses the unscaled size; both
			// feed the same wave_delay range.
			var size = ScreenSize();

			this.top_y = 22 + this.inset + ( this.sz + this.inset ) * 0; // hack
			this.bot_y = size.Y - ( this.sz + this.inset );

			// Re-arms the "hide_menu" timeout with -1 ms before the buttons are removed.
			reset_timer( -1 );

			// Only the GPS static is cleared here; the other static buttons are cleared the next
			// time SetupViews runs.
			staticGpsButton = null;

			if( this.buttonChart != null ) {
				var btnCh = this.buttonChart;
				// The field is nulled before the shrink starts, and the handler is detached, so a
				// tap during the animation does nothing.
				this.buttonChart = null;
				btnCh.TouchUpInside = null;
				btnCh.AnimateShrink( btnCh.main_mesh, "btnCh",
					() => { btnCh.RemoveFromSuperview(); } );
			}

			int i = 1;

			foreach( var btn in this.buttonsTL ) {
				// Each iteration copies the button into its own local so the removal callback
				// removes that button when its slide finishes.
				var capturedButton = btn;
				// Handlers are detached so the buttons cannot fire while sliding out; the lists
				// are cleared right away, so toggleMenu reports the menu hidden even before the
				// animations end.
				capturedButton.TouchUpInside = null;
				var name = "btnTL" + i;
				pop_or_slide_left( capturedButton, "anim_name", capturedButton == this.wasPressed, () => { capturedButton.RemoveFromSuperview(); } );
			}
			this.buttonsTL.Clear();

			i = 1;

			foreach( var btn in this.buttonsTR ) {
				var capturedButton = btn;
				capturedButton.TouchUpInside = null;
				var name = "btnTR" + i;
				pop_or_slide_right( capturedButton, "anim_name", capturedButton == this.wasPressed, () => { capturedButton.RemoveFromSuperview(); } );
			}
			this.buttonsTR.Clear();

			i = 1;

			foreach( var btn in this.buttonsBL ) {
				var capturedButton = btn;
				capturedButton.TouchUpInside = null;
				var name = "btnBR" + i;
				pop_or_slide_left( capturedButton, "anim_name", capturedButton == this.wasPressed, () => { capturedButton.RemoveFromSuperview(); } );
			}
			this.buttonsBL.Clear();

			i = 1;

			foreach( var btn in this.buttonsBR ) {
				var capturedButton = btn;
				capturedButton.TouchUpInside = null;
				var name = "btnBR" + i;
				pop_or_slide_right( capturedButton, "anim_name", capturedButton == this.wasPressed, () => { capturedButton.RemoveFromSuperview(); } );
			}
			this.buttonsBR.Clear();
		}

		private void pop_or_slide_left( MButton btn, string name, bool selected, Action cb )
		{
			var r = btn.main_mesh.layer_Frame;
			// Slides from the button's current centre to x = -width/2, which places it just past
			// the left edge. The delay comes from the same wave as the slide-in.
			btn.AnimateSlideIn( r.X + r.Width/2, -r.Width + r.Width/2, r.Y + r.Height/2, (nfloat)this.wave_delay( (float)r.Y ), cb );
		}

		private void pop_or_slide_right( MButton btn, string name, bool selected, Action cb )
		{
			var r = btn.main_mesh.layer_Frame;
			var s = this.ScreenNewSize();
			// Slides the centre to s.X + width/2, just past the right edge of the unscaled view.
			btn.AnimateSlideIn( r.X + r.Width/2, (nfloat)s.X + r.Width/2, r.Y + r.Height/2, (nfloat)this.wave_delay( (float)r.Y ), cb );
		}

		// toggle the menu state between normal/reveal. call this on press
		
		public void toggleMenu()
		{
			// buttonsTL is filled by SetupViews and emptied by reset, so its count tells whether
			// the corner buttons are showing.
			if( this.buttonsTL.Count > 0 ) {
				this.reset();
			} else {
				this.SetupViews();
			}
		}

		public void button_state_init()
		{
			var sz = 44;
			var btn = new MButton( new CGRect( 0, 0, sz, sz ) );
			// Touch area is enlarged by 1.4 and vertical tracking is on, so the button accepts
			// both taps and upward swipes.
			btn.touch_size = 1.4f;
			btn.touch_active = true;
			btn.foreground_images( "menu_plain_wiggle.png", "menu_blank_move.png", 1f, 1f );
			btn.background_image( "menu_blank.png" );
			btn.scene_update();
			btn.main_mesh.align_mask = GLMesh.AlignMaskRight | GLMesh.AlignMaskLeft | GLMesh.AlignMaskBottom;
			btn.main_mesh.tag = 142;
			btn.gesture.track_vert = true; // make this button respond to vert swipes by default
			btn.TouchUpInside = (MButton o) => {
				toggleMenu();
			};
			// While the finger slides, x is mapped to a command and shown as a hint; the hint is
			// popped on release.
			btn.SlideUpUpdate = (MButton o, int x) => {
				var cmd = pos_to_cmd( x );
				native.menu_hint_show( cmd_to_text( cmd ), x, cmd );
			};
			btn.SlideUpAction = (MButton o, int x) => {
				native.menu_hint_pop();
				var scene = SceneVC.instance;
				var cmd = pos_to_cmd( x );
				// Command 0 (the dead zone or beyond the last band) hides overlays; 1 to 4 toggle
				// one overlay each. TestStuff then runs for every command.
				if( cmd == 0 ) {
					scene.HideOverlays();
				} else if( cmd == 1 ) {
					scene.ToggleWeather();
				} else if( cmd == 2 ) {
					scene.ToggleRoutes();
				} else if( cmd == 3 ) {
					scene.ToggleChartPublishers();
				} else if( cmd == 4 ) {
					scene.TogglePilot();
				}

				scene.TestStuff();
			};
			SceneController.instance.view.hud_layer.AddSubview( btn );
			this.menuButton = btn;
			// Published globally and laid out by the scene so other code can position the button.
			SceneController.globalMenuButton = this.menuButton;
			SceneVC.instance.menuButtonLayout();
		}

		/// <summary>
		/// The first 44 units are a dead zone returning 0, and the rest of the view height is split
		/// into four equal bands. Example: height 844 gives avail 800 and h 200, so pos 100 → 1,
		/// 300 → 2, 500 → 3, 700 → 4, and pos ≥ 844 → 0.
		/// </summary>
		private int pos_to_cmd( int pos )
		{
			int spacer = 44;  // area where its not active
			if( pos < spacer ) { return 0; }  // none
			var avail = SceneVC.instance.View.Bounds.Height - 44; // total area
			nfloat h = avail / 4;

			if( pos < spacer + 1 * h ) { return 1; }  // weather
			if( pos < spacer + 2 * h ) { return 2; }  // shipping routes
			if( pos < spacer + 3 * h ) { return 3; }  // chart publishers
			if( pos < spacer + 4 * h ) { return 4; }  // pilot charts

			return 0;
		}

		/// <summary>
		/// Labels for the pos_to_cmd results; any other value gives "Unknown".
		/// </summary>
		private string cmd_to_text( int cmd )
		{
			if( cmd == 0 ) { return "none"; }
			if( cmd == 1 ) { return "Metvuw Weather"; }
			if( cmd == 2 ) { return "Shipping Routes"; }
			if( cmd == 3 ) { return "Chart Publishers"; }
			if( cmd == 4 ) { return "Pilot Charts"; }
			return "Unknown";
		}

		/// <summary>
		/// Moves the menu button by delta vertically over 0.3 s with ease-out, then calls cb. The
		/// completion lambda invokes cb directly, so callers pass a non-null action.
		/// </summary>
		public void AnimateMenuButton( float delta, Action cb )
		{
			// slide main menu button vertically
			var p = menuButton.main_mesh.layer_Position;
			p = new CGPoint( p.X, p.Y + (nfloat)delta );
			var ani = menuButton.AnimateProperty( menuButton.main_mesh, "meshPosition", new POPValue(p), "ani_menu_btn",
				() => { cb(); } );
			ani.duration = 0.3f;
			ani.timingFunction = new POPTimingFunction( POPTimingType.EaseOut );
			ani.beginTime = CoreAnimation.CAAnimation.CurrentMediaTime();
		}

		/// <summary>
		/// Re-syncs every static button highlight with current state; buttons not created are
		/// skipped by their null checks.
		/// </summary>
		public void updateButtons()
		{
			updateGpsButton();
			updateCalipersButton();
			updateInfoButton();
			updateHDButton();
			updateDeletionButton();
		}
	}
}
