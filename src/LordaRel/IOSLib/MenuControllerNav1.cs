/*
 * Builds, animates and removes a menu of nine edge buttons and a center chart button, plus a
 * bottom menu button whose vertical slide picks one of five overlay commands. MenuControllerNav1
 * is created once, stores itself in a static instance, and 100 ms later creates the menu button.
 * Tapping that button calls toggleMenu, which either runs SetupViews to slide the edge buttons in
 * or reset to slide them out, using buttonBR3 as the sign that the menu is up. Every edge-button
 * tap records the button in wasPressed and restarts the hide timer, and the timer keeps extending
 * while any edge button is mid-gesture. The two Native classes own the UIKit label that shows the
 * slide hint, and the second also draws crosshair lines. TilesetInfoVC shows a bundled HTML page
 * with an optional Done button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using OpenTK;
using Foundation;
using UIKit;
using CoreGraphics;

namespace LordaRel.IOSLib
{
  /// <summary>
  /// Controller for the edge menu. SetupViews removes any existing corner-column buttons before
  /// building new ones, and reset nulls every button field before its exit animation finishes.
  /// </summary>
  public class MenuControllerNav1
  {
    /// <summary>
    /// Set by the constructor so other code can reach the live controller; a second construction
    /// overwrites it.
    /// </summary>
    static public MenuControllerNav1 instance;
    SceneController sceneController;

    /// <summary>
    /// Created in the constructor after instance is set; its constructor captures
    /// SceneVC.instance.View at that moment, so SceneVC must already exist.
    /// </summary>
    public MenuControllerNav1Native native;
    
    public MButton buttonChart;

    public MButton buttonTL1;
    public MButton buttonTL2;
    public MButton buttonTL3;
    public MButton buttonBL3;
    public MButton buttonBL2;
    public MButton buttonBL1;
    public MButton buttonBR3;
    public MButton buttonBR2;
    public MButton buttonBR1;
    /// <summary>
    /// Last edge button tapped; reset compares each button against it and passes the result as the
    /// selected flag when animating that button out.
    /// </summary>
    public MButton wasPressed;
    /// <summary>
    /// Assigned only in button_init, so AnimateMenuButton needs that delayed setup to have run
    /// first.
    /// </summary>
    public MButton menuButton;

    private float top_y; // where the first buttons will land
    private float bot_y; // where bottom buttons will land
    private float ani_wave; // sum of added delays to go from top to bottom

    public int inset = 25; // distance between buttons
    public int sz = 44; // button icon dimensions

    /// <summary>
    /// 120000 ms is two minutes of inactivity; each extension granted while a gesture is active
    /// adds 60000 ms, one minute.
    /// </summary>
    public int TIMEOUT_HIDE = 120000; // inactivity time before hiding menu
    public int TIMEOUT_EXTEND = 60000; // extend by this after menu gestures
    
    /// <summary>
    /// View bounds multiplied by SceneController.ScreenScale; reset uses this scaled height for
    /// bot_y.
    /// </summary>
    public Vector2 ScreenSize() {
      Vector2 deviceSize = new Vector2((float)SceneVC.instance.View.Bounds.Size.Width, (float)SceneVC.instance.View.Bounds.Size.Height);
      return deviceSize * SceneController.ScreenScale;
    }
    
    /// <summary>
    /// Unscaled view bounds; SetupViews and pop_or_slide_right place buttons in these units.
    /// </summary>
    public Vector2 ScreenNewSize() {
      Vector2 deviceSize = new Vector2((float)SceneVC.instance.View.Bounds.Size.Width, (float)SceneVC.instance.View.Bounds.Size.Height);
      return deviceSize;
    }

    /// <summary>
    /// Stores itself as instance before creating native, then defers button_init by 100 ms with
    /// MTimer.Delay, so menuButton stays null until that delay has passed.
    /// </summary>
    public MenuControllerNav1 (SceneController sceneController)
    {
      this.sceneController = sceneController;
      instance = this;
      native = new MenuControllerNav1Native (this);

      // wait to do this until View has had time to set up
      MTimer.Delay (100, button_init);
    }

    // down here so we have access to other constructs
    public void SetupViews()
    {
      float scale = SceneController.ScreenScale;
      SceneOld normalView = SceneController.instance.view;
      SceneOld menuView = SceneController.instance.view;
      // All edge positions below are in unscaled view units from ScreenNewSize.
      Vector2 deviceSize = ScreenNewSize ();

      // chart menu button in the MIDDLE
      buttonChart = new MButton (true); // no background by default
      buttonChart.foreground_images ("edit.png", null, 0.7f, 0f);
      buttonChart.scene_update ();
      // Tap handler: record the button, restart the two-minute hide timer, then open the chart
      // menu; every edge button follows the same record-then-reset pattern before its own action.
      buttonChart.TouchUpInside = (MButton o) => {
        wasPressed = o;
        reset_timer(TIMEOUT_HIDE);
        ExtraUI.instance.show_chart_menu();
      };
      // Pop-in animation keyed "btnCh"; reset shrinks the button out under the same key.
      buttonChart.AnimatePopIn (buttonChart.main_mesh, "btnCh", 1f, null);
      normalView.AddSubview (buttonChart);

      // With inset 25 and sz 44, top_y is 22 + 25 = 47 and bot_y is the view height minus 69; on a
      // 768-high view bot_y is 699. wave_delay reads both, so they must be set before the first
      // AnimateSlideIn below.
      top_y = 22 + inset + (sz + inset) * 0;
      bot_y = deviceSize.Y - (sz + inset);
      // Total stagger spread across a column: wave_delay gives 0.4 at top_y and 0 at bot_y.
      ani_wave = 0.4f;
      float ypos = 0;

      int i = 0;

      // start of top left
      if (buttonTL1 != null)
        buttonTL1.RemoveFromSuperview(); // cleanup?
      // Unlike the other buttons, this one gets its image from updateGpsButton, which returns
      // early unless buttonTL1 is already assigned.
      buttonTL1 = new MButton (new CGRect(0, 0, sz, sz)); // the gps button
      buttonTL1.scene_update ();
      updateGpsButton (buttonTL1);
  
      buttonTL1.TouchUpInside = (MButton o) => {
        wasPressed = o;
        reset_timer(TIMEOUT_HIDE);
        SceneController.instance.toggle_gps();
      };

      buttonTL1.main_mesh.align_mask = GLMesh.AlignMaskTop | GLMesh.AlignMaskLeft;
      // The top-left column steps down by sz + inset = 69: ypos is 47, 116 and 185 for i = 0, 1
      // and 2.
      ypos = 22 + inset + (sz + inset) * i; // one below
      i++;
      // Slides the center from x = -22, half a button past the left edge, to x = 47, which leaves
      // a 25-unit inset; y is the center, ypos + 22. On a 768 view the delay at ypos 47 is (699 -
      // 47) / 652 * 0.4 = 0.4.
      buttonTL1.AnimateSlideIn (-sz + sz / 2, inset + sz / 2, ypos + sz / 2, wave_delay (ypos), null);
      normalView.AddSubview (buttonTL1);

      if (buttonTL2 != null)
        buttonTL2.RemoveFromSuperview(); // cleanup?
      buttonTL2 = new MButton (new CGRect(0, 0, sz, sz)); // the calipers button
      buttonTL2.foreground_images ("Calipers.png", null, 0.9f, 0f); 
      buttonTL2.scene_update ();
  
      buttonTL2.TouchUpInside = (MButton o) => {
        wasPressed = o;
        reset_timer(TIMEOUT_HIDE);
        TouchSelect.instance.toggle_calipers();
      };

      buttonTL2.main_mesh.align_mask = GLMesh.AlignMaskTop | GLMesh.AlignMaskLeft;
      ypos = 22 + inset + (sz + inset) * i; // one below
      i++;
      buttonTL2.AnimateSlideIn (-sz + sz / 2, inset + sz / 2, ypos + sz / 2, wave_delay (ypos), null);
      normalView.AddSubview (buttonTL2);
  
      // route finding
      if (buttonTL3 != null)
        buttonTL3.RemoveFromSuperview(); // cleanup?
      buttonTL3 = new MButton (new CGRect (0, 0, sz, sz)); // the route button
      buttonTL3.foreground_images ("Route.png", null, 0.9f, 0f); 
      buttonTL3.scene_update ();
  
      buttonTL3.TouchUpInside = o => {
        wasPressed = o;
        reset_timer(TIMEOUT_HIDE);
        Dlg.Alert ("Route implementation incomplete", "", null);
      };
      
      buttonTL3.main_mesh.align_mask = GLMesh.AlignMaskTop | GLMesh.AlignMaskLeft;
      ypos = 22 + inset + (sz + inset) * i; // one below
      i++;
      buttonTL3.AnimateSlideIn (-sz + sz / 2, inset + sz / 2, ypos + sz / 2, wave_delay (ypos), null);
      normalView.AddSubview (buttonTL3);
      
      // restart from bottom going up
      i = 1;

      // data sources and sharing
      if (buttonBL1 != null)
        buttonBL1.RemoveFromSuperview(); // cleanup?
      buttonBL1 = new MButton (new CGRect (0, 0, sz, sz)); // the data sources button
      buttonBL1.foreground_images ("stash.png", "stash.png");
      buttonBL1.scene_update ();
      buttonBL1.switch_tex (SceneController.instance.terrain_visible ());
      
      buttonBL1.TouchUpInside = (MButton o) => {
        wasPressed = o;
        reset_timer(TIMEOUT_HIDE);
        Dlg.Alert("Data sources and sharing implementation incomplete", "", null);
      };

      buttonBL1.main_mesh.align_mask = GLMesh.AlignMaskBottom | GLMesh.AlignMaskLeft;
      // The bottom columns step up from the bottom edge: with i = 1, 2 and 3, ypos is the height
      // minus 69, 138 and 207. buttonBL1 sits lowest, where ypos equals bot_y, so its wave_delay
      // is 0 and it enters first.
      ypos = deviceSize.Y - (sz + inset) * i; // one above
      i++;
      buttonBL1.AnimateSlideIn (-sz + sz / 2, inset + sz / 2 + (sz + inset) * 0, ypos + sz / 2, wave_delay (ypos), null);
      normalView.AddSubview (buttonBL1);
      
      if (buttonBL2 != null)
        buttonBL2.RemoveFromSuperview(); // cleanup?
      buttonBL2 = new MButton (new CGRect (0, 0, sz, sz)); // the terrain button
      buttonBL2.foreground_images ("earth_nosel.png", "earth.png");
      buttonBL2.scene_update ();
      buttonBL2.switch_tex (SceneController.instance.terrain_visible ());

      buttonBL2.TouchUpInside = (MButton o) => {
        wasPressed = o;
        reset_timer(TIMEOUT_HIDE);
        SceneController.instance.toggle_terrain ();
        // Reads the terrain state back after toggling, so the texture matches the actual state
        // instead of assuming the toggle flipped it.
        buttonBL2.switch_tex (SceneController.instance.terrain_visible ());
      };
      
      buttonBL2.main_mesh.align_mask = GLMesh.AlignMaskBottom | GLMesh.AlignMaskLeft;
      ypos = deviceSize.Y - (sz + inset) * i; // one above
      i++;
      buttonBL2.AnimateSlideIn (-sz + sz / 2, inset + sz / 2 + (sz + inset) * 0, ypos + sz / 2, wave_delay (ypos), null);
      normalView.AddSubview (buttonBL2);
      buttonBL2.gesture.track_horiz = true; // buttons are sensitive to slide toward bottom
      buttonBL2.gesture.track_only = true; // ignore normal touches (which will still handle track_horiz)
      
      // also down here cuz it has to be on top
      if (buttonBL3 != null)
        buttonBL3.RemoveFromSuperview(); // cleanup?
      buttonBL3 = new MButton (new CGRect (0, 0, sz, sz)); // the chart button
      buttonBL3.foreground_images ("chart_nosel.png", "chart_maybe.png", 0.5f, 0.5f);
      buttonBL3.scene_update (); // only needed to switch images ?
      buttonBL3.switch_tex (SceneController.showChart); // true = chart
      
      buttonBL3.TouchUpInside = (MButton o) => {
        wasPressed = o;
        reset_timer(TIMEOUT_HIDE);
        // Toggling the chart clears want_pilot and picks the chart again before the texture is
        // synced to SceneController.showChart.
        SceneController.instance.toggle_chart();
        Charting.want_pilot = false;
        Charting.select_best_chart();
        buttonBL3.switch_tex (SceneController.showChart);
      };
      
      buttonBL3.main_mesh.align_mask = GLMesh.AlignMaskBottom | GLMesh.AlignMaskLeft;
      ypos = deviceSize.Y - (sz + inset) * i; // one above
      i++;
      buttonBL3.AnimateSlideIn (-sz + sz / 2, inset + sz / 2 + (sz + inset) * 0, ypos + sz / 2, wave_delay (ypos), null);
      normalView.AddSubview (buttonBL3);
      buttonBL3.gesture.track_horiz = true; // buttons are sensitive to slide toward bottom
      buttonBL3.gesture.track_only = true; // ignore normal touches (which will still handle track_horiz)

      // The bottom-right column restarts at i = 1, so its rows line up with the bottom-left ones.
      i = 1;

      // settings button
      if (buttonBR1 != null)
        buttonBR1.RemoveFromSuperview(); // cleanup?
      buttonBR1 = new MButton (new CGRect (0, 0, sz, sz)); // the settings button
      buttonBR1.foreground_images ("settings.png", null, 0.9f, 0f);
      buttonBR1.scene_update ();
	  
      buttonBR1.TouchUpInside = (MButton o) => {
        wasPressed = o;
        reset_timer(TIMEOUT_HIDE);
        ExtraUI.instance.show_settings(true);
      };
      
      buttonBR1.main_mesh.align_mask = GLMesh.AlignMaskBottom | GLMesh.AlignMaskRight;
      ypos = deviceSize.Y - (sz + inset) * i; // one above
      i++;
      // Mirror of the left slide: the center moves from half a button past the right edge to the
      // width minus 47, leaving a 25-unit right inset.
      buttonBR1.AnimateSlideIn (deviceSize.X + sz / 2, deviceSize.X + sz / 2 - (sz + inset), ypos + sz / 2, wave_delay (ypos), null);
      normalView.AddSubview (buttonBR1);
      
      // favourites button
      if (buttonBR2 != null)
        buttonBR2.RemoveFromSuperview(); // cleanup?
      buttonBR2 = new MButton (new CGRect (0, 0, sz, sz)); // the favourites button
      buttonBR2.foreground_images("favs.png", null, 1f, 0f);
      buttonBR2.scene_update ();

      buttonBR2.TouchUpInside = (MButton o) => {
        wasPressed = o;
        reset_timer(TIMEOUT_HIDE);
        ExtraUI.instance.left_panel_toggle();
      };
      buttonBR2.main_mesh.align_mask = GLMesh.AlignMaskBottom | GLMesh.AlignMaskRight;
      ypos = deviceSize.Y - (sz + inset) * i; // one above
      i++;
      buttonBR2.AnimateSlideIn (deviceSize.X + sz / 2, deviceSize.X + sz / 2 - (sz + inset), ypos + sz / 2, wave_delay (ypos), null);
      normalView.AddSubview (buttonBR2);
      buttonBR2.gesture.track_horiz = true; // buttons are sensitive to slide toward bottom
      buttonBR2.gesture.track_only = true; // ignore normal touches (which will still handle track_horiz)
      
      // status button; down here so touch list ranks first
      if (buttonBR3 != null)
        buttonBR3.RemoveFromSuperview(); // cleanup?
      buttonBR3 = new MButton (new CGRect (0, 0, sz, sz)); // the status button
      buttonBR3.foreground_images ("questionmark.png", null, 0.7f, 0f);
      buttonBR3.scene_update ();
	  
      buttonBR3.TouchUpInside = (MButton o) => {
        wasPressed = o;
        reset_timer(TIMEOUT_HIDE);
        SceneVC.instance.toggle_status (); // keeping menu pinned up
      };
      
      buttonBR3.main_mesh.align_mask = GLMesh.AlignMaskBottom | GLMesh.AlignMaskRight;
      ypos = deviceSize.Y - (sz + inset) * i; // one above
      i++;
      buttonBR3.AnimateSlideIn (deviceSize.X + sz / 2, deviceSize.X + sz / 2 - (sz + inset), ypos + sz / 2, wave_delay (ypos), null);
      normalView.AddSubview (buttonBR3);
      
      // set up initial timeout
      reset_timer (TIMEOUT_HIDE);
    }

    // gps state could change; reflect it
    public void updateGpsButton(MButton newTrackButton = null)
    {
      // Returns early while the menu is hidden, because reset nulls buttonTL1; updateButtons
      // therefore does nothing in that state.
      if (buttonTL1 == null)
        return;
      string image;
      // Disabled GPS selects the disabled image and anything else the startup one; an active ship
      // overrides either choice with the active image.
      image = SceneController.gps_disabled ? "TrackingDisabled.png" : "TrackingStartup.png";
      if (Navigation.ship_active())
        image = "TrackingActive.png";
      buttonTL1.foreground_image(image, 0.85f);
    }
    
    /// <summary>
    /// Linear stagger that is largest at the top: ani_wave at y = top_y and 0 at y = bot_y. Example
    /// with top_y 47, bot_y 699 and ani_wave 0.4: y = 373 gives 326 / 652 * 0.4 = 0.2.
    /// </summary>
    public float wave_delay(float y)
    {
      return (bot_y - y) / (bot_y - top_y) * ani_wave;
    }

    /// <summary>
    /// Reverse stagger used when hiding: 0 at top_y and ani_wave at bot_y, so the exit wave starts
    /// at the top while the entry wave starts at the bottom.
    /// </summary>
    public float wave_delay_inv(float y)
    {
      return (1 - (bot_y - y) / (bot_y - top_y)) * ani_wave;
    }

    /// <summary>
    /// Schedules one callback under the name "hide_menu". When it fires, a gesture on any edge
    /// button reschedules it for TIMEOUT_EXTEND; otherwise the menu hides. Each edge-button tap
    /// calls this with TIMEOUT_HIDE to restart the full countdown.
    /// </summary>
    public void reset_timer(int ms) // ms=-1 clears
    {
      this.setTimeout("hide_menu", () => {
        if (menu_active())
          reset_timer(TIMEOUT_EXTEND);
        else
          hideMenuNow();
      }, ms);
    }

    public void hideMenuNow()
    {
      // buttonBR3 is the last button SetupViews builds and reset nulls it, so a null here means
      // the menu is already down.
      if (buttonBR3 == null) // already hidden
        return;
      reset();
    }

    // are users currently gesturing with any of our menu buttons?
    bool menu_active()
    {
      // Polls the gesture_active flag of each edge button, skipping null ones, so this can run
      // while the menu is hidden.
      if (buttonBR3 != null && buttonBR3.gesture_active)
        return true;
      if (buttonBR2 != null && buttonBR2.gesture_active)
        return true;
      if (buttonBR1 != null && buttonBR1.gesture_active)
        return true;
      if (buttonBL3 != null && buttonBL3.gesture_active)
        return true;
      if (buttonBL2 != null && buttonBL2.gesture_active)
        return true;
      if (buttonBL1 != null && buttonBL1.gesture_active)
        return true;
      if (buttonTL1 != null && buttonTL1.gesture_active)
        return true;
      if (buttonTL2 != null && buttonTL2.gesture_active)
        return true;
      if (buttonTL3 != null && buttonTL3.gesture_active)
        return true;
      return false;
    }

    /// <summary>
    /// Hides the menu. It recomputes the wave bounds and cancels the hide timer with -1. Then, for
    /// each live button, it captures the button in a local, nulls the field, clears its tap handler
    /// so a tap during the exit does nothing, and animates it out, removing it from its superview
    /// in the completion callback.
    /// </summary>
    public void reset()
    {
      Vector2 deviceSize = ScreenSize ();
      // top_y and bot_y are recomputed here because wave_delay_inv in the slide-out helpers reads
      // them.
      top_y = 22 + inset + (sz + inset) * 0;
      bot_y = deviceSize.Y - (sz + inset);
      reset_timer (-1);
      if (buttonChart != null) {
        // The local keeps the old button reachable from the completion callback after the field
        // has been nulled, or replaced by a new SetupViews run during the animation.
        var btnCh = buttonChart;
        buttonChart = null; // triggers EraseAll in parent auto-layout
        btnCh.TouchUpInside = null;
        btnCh.AnimateShrink (btnCh.main_mesh, "btnCh", () => {
          btnCh.RemoveFromSuperview();
        });
      }

      if (buttonTL1 != null) {
        var btnTL1 = buttonTL1;
        buttonTL1 = null; // triggers EraseAll in parent auto-layout
        btnTL1.TouchUpInside = null;
        // Left-side buttons leave through pop_or_slide_left; the comparison with wasPressed marks
        // the button tapped last.
        pop_or_slide_left(btnTL1, "btnTL1", btnTL1 == wasPressed, () => {
          btnTL1.RemoveFromSuperview();
        });
      }

      if (buttonTL2 != null) {
        var btnTL2 = buttonTL2;
        buttonTL2 = null; // triggers EraseAll in parent auto-layout
        btnTL2.TouchUpInside = null;
        pop_or_slide_left(btnTL2, "btnTL2", btnTL2 == wasPressed, () => {
          btnTL2.RemoveFromSuperview();
        });
      }

      if (buttonTL3 != null) {
        var btnTL3 = buttonTL3;
        buttonTL3 = null; // triggers EraseAll in parent auto-layout
        btnTL3.TouchUpInside = null;
        pop_or_slide_left(btnTL3, "btnTL3", btnTL3 == wasPressed, () => {
          btnTL3.RemoveFromSuperview();
        });
      }

      if (buttonBL1 != null) {
        var btnBL4 = buttonBL1;
        buttonBL1 = null; // triggers EraseAll in parent auto-layout
        btnBL4.TouchUpInside = null;
        pop_or_slide_left(btnBL4, "btnBL1", btnBL4 == wasPressed, () => {
          btnBL4.RemoveFromSuperview();
        });
      }

      if (buttonBL2 != null) {
        var btnBL1 = buttonBL2;
        buttonBL2 = null; // triggers EraseAll in parent auto-layout
        btnBL1.TouchUpInside = null;
        pop_or_slide_left(btnBL1, "btnBL1", btnBL1 == wasPressed, () => {
          btnBL1.RemoveFromSuperview();
        });
      }

      if (buttonBL3 != null) {
        var btnBL2 = buttonBL3;
        buttonBL3 = null; // triggers EraseAll in parent auto-layout
        btnBL2.TouchUpInside = null;
        pop_or_slide_left(btnBL2, "btnBL2", btnBL2 == wasPressed, () => {
          btnBL2.RemoveFromSuperview();
        });
      }

      // Right-column buttons leave past the right edge instead.
      if (buttonBR1 != null) {
        var btnBR1 = buttonBR1;
        buttonBR1 = null; // triggers EraseAll in parent auto-layout
        btnBR1.TouchUpInside = null;
        pop_or_slide_right(btnBR1, "btnBR1", btnBR1 == wasPressed, () => {
          btnBR1.RemoveFromSuperview();
        });
      }

      if (buttonBR2 != null) {
        var btnBR2 = buttonBR2;
        buttonBR2 = null; // triggers EraseAll in parent auto-layout
        btnBR2.TouchUpInside = null;
        pop_or_slide_right(btnBR2, "btnBR4", btnBR2 == wasPressed, () => {
          btnBR2.RemoveFromSuperview();
        });
      }

      if (buttonBR3 != null) {
        var btnBR3 = buttonBR3;
        buttonBR3 = null; // triggers EraseAll in parent auto-layout
        btnBR3.TouchUpInside = null;
        pop_or_slide_right(btnBR3, "btnBR3", btnBR3 == wasPressed, () => {
          btnBR3.RemoveFromSuperview();
        });
      }
    }

    /// <summary>
    /// Reads the button's current frame and slides its center from where it is now to -width/2,
    /// fully past the left edge. The delay comes from wave_delay_inv of the frame's top edge, so
    /// higher buttons leave first.
    /// </summary>
    void pop_or_slide_left(MButton btn, string name, bool selected, Action cb)
    {
      CGRect f = btn.main_mesh.layer_Frame;

      float dly = wave_delay_inv((float)f.Top);

      btn.AnimateSlideIn(f.Left + f.Width/2, -f.Width + f.Width/2, f.Top + f.Height/2, dly, cb);
    }

    /// <summary>
    /// Same as the left version, except that the end center is the unscaled view width plus
    /// width/2, fully past the right edge.
    /// </summary>
    void pop_or_slide_right(MButton btn, string name, bool selected, Action cb)
    {
      CGRect f = btn.main_mesh.layer_Frame;

      float dly = wave_delay_inv((float)f.Top);

      Vector2 deviceSize = ScreenNewSize();
      btn.AnimateSlideIn(f.Left + f.Width/2, (float)deviceSize.X + f.Width/2, f.Top + f.Height/2, dly, cb);
    }

    /// <summary>
    /// buttonBR3 acts as the visibility flag. Non-null means the menu is up, so it is hidden; null
    /// means the menu is built fresh, even while the previous buttons are still animating out.
    /// </summary>
    public void toggleMenu()
    {
      if (buttonBR3 != null)
        reset();
      else
      {
        SetupViews();
      }
    }

    /// <summary>
    /// Maps the menu button's slide y to a command: below 44 gives 0, the rest of the view height
    /// is cut into four equal bands giving 1 to 4, and anything past the fourth band gives 0.
    /// Example on a 768-high view: each band is 724 / 4 = 181, so y = 300 is below 44 + 362 = 406
    /// and yields 2.
    /// </summary>
    int pos_to_cmd(int pos)
    {
      int smallTop = 44;
      if (pos < smallTop)
        return 0;
      nfloat height = SceneVC.instance.View.Bounds.Height - 44;
      nfloat each = height / 4;
      if (pos < smallTop+each*1)
        return 1;
      if (pos < smallTop+each*2)
        return 2;
      if (pos < smallTop+each*3)
        return 3;
      if (pos < smallTop+each*4)
        return 4;
      return 0;
    }
    
    // buttons that slide from the top:
    public void button_init()
    {
      int sz = 44;

      MButton menu = new MButton(new CGRect(0, 0, sz, sz));
      menu.touch_size = 1.4f; // expand the touch border
      menu.touch_active = true; // make topmost while showing
      menu.foreground_images("menu_plain_wiggle.png", "menu_blank_move.png", 1, 1);
      menu.background_image("menu_blank.png");
      menu.scene_update(); // so image goes in
      menu.main_mesh.align_mask = GLMesh.AlignMaskRight | GLMesh.AlignMaskLeft | GLMesh.AlignMaskBottom;
      menu.main_mesh.tag = 142;
            
      // Vertical tracking feeds the SlideUpUpdate and SlideUpAction callbacks with a y value,
      // while a tap goes to TouchUpInside.
      menu.gesture.track_vert = true;
      menu.TouchUpInside = (MButton o) => {
        toggleMenu ();
      };
      // While sliding, the hint label shows the command name for the band the current y falls in.
      menu.SlideUpUpdate = (MButton o, int y) => {
        int cmd = pos_to_cmd(y);
        native.menu_hint_show(cmd_to_text(cmd), y, cmd);
      };
      // On release the hint fades out first, then the command for the final y runs: cmd 0 hides
      // overlays and 1 to 4 each toggle one overlay. TestStuff runs after every release, whatever
      // the command.
      menu.SlideUpAction = (MButton o, int y) => {
        /*
         None
         Weather
         Routes
         Chart Publishers
         Pilot Charts
         */
        native.menu_hint_pop();
        SceneVC scene = SceneVC.instance;
        int cmd = pos_to_cmd(y);
        if (cmd == 0)
          scene.HideOverlays();
        else if (cmd == 1)
          scene.ToggleWeather();
        else if (cmd == 2)
          scene.ToggleRoutes();
        else if (cmd == 3)
          scene.ToggleChartPublishers();
        else if (cmd == 4)
          scene.TogglePilot();
        scene.TestStuff();
      };

      SceneController.instance.view.hud_layer.AddSubview (menu);
      menuButton = menu;
      SceneVC.instance.menuButtonLayout(); // position, size, tap target sizes
    }
    
    /// <summary>
    /// Text for the hint label. pos_to_cmd only yields 0 to 4, so the fallback string is reached
    /// only through other callers.
    /// </summary>
    string cmd_to_text(int cmd)
    {
      if (cmd == 0)
        return "none";
      if (cmd == 1)
        return "Metvuw Weather";
      if (cmd == 2)
        return "Shipping Routes";
      if (cmd == 3)
        return "Chart Publishers";
      if (cmd == 4)
        return "Pilot Charts";
      return "Unknown";
    }

    /// <summary>
    /// Moves the menu button vertically by delta over 0.3 s with ease-out and then calls cb, which
    /// must be non-null because the completion calls it directly. Setting beginTime to the current
    /// media time starts the animation at once.
    /// </summary>
    public void AnimateMenuButton(float delta, Action cb)
    {
      var btn = menuButton;
      GLMesh mesh = btn.main_mesh;
      CGPoint fr = mesh.layer_Position;
      POPBasicAnimation move_it = btn.AnimateProperty (mesh, "meshPosition", new POPValue (new CGPoint (fr.X, fr.Y+delta)), "ani_menu_btn", () => {
        cb();
      });
      move_it.duration = 0.3f;
      move_it.timingFunction = new POPTimingFunction(POPTimingType.EaseOut);
      move_it.beginTime = CoreAnimation.CAAnimation.CurrentMediaTime ();      
    }

    /// <summary>
    /// Re-syncs the GPS image with the current tracking state; does nothing while the menu is
    /// hidden.
    /// </summary>
    public void updateButtons()
    {
      updateGpsButton(null);
    }
  }

  /// <summary>
  /// UIKit side of the slide hint: a rounded label reused across updates and discarded after each
  /// pop.
  /// </summary>
  public class MenuControllerNav1Native
  {
    MenuControllerNav1 controller;
    UIView vc_view;            // the size of the view we put it on
    UILabel menu_sel_view;
    /// <summary>
    /// True during the 0.2 s fade, when menu_hint_show ignores updates so the fading label is
    /// neither moved nor recolored.
    /// </summary>
    bool menu_sel_animating = false;
    
    public MenuControllerNav1Native(MenuControllerNav1 controller)
    {
      this.controller = controller;
      vc_view = SceneVC.instance.View;
    }

    /// <summary>
    /// Creates the 200x44 label on the first call after a pop, then sets its text and center. The
    /// center y is the height - ypos - 110, so the label rises as ypos grows; on a 768 view, ypos
    /// 300 puts it at y 358.
    /// </summary>
    public void menu_hint_show(string text, int ypos, int cmd)
    {
      if (menu_sel_animating)
        return;
      if (menu_sel_view == null)
      {
        UILabel h = new UILabel();
        h.Frame = new CGRect(0, 0, 200, 44);
        h.TextAlignment = UITextAlignment.Center;
        h.Layer.CornerRadius = 10;
        vc_view.AddSubview(h);
        menu_sel_view = h;
      }
      menu_sel_view.Text = text;
      menu_sel_view.Center = new CGPoint(vc_view.Bounds.Width / 2, vc_view.Bounds.Height - ypos - 44 - 44 - 22);
      // The tint strengthens with the command: cmd 0 gives grey at alpha 0.4, and cmd 3 gives red
      // 0.9 at alpha 1.0.
      float norm = cmd / 3.0f;
      menu_sel_view.Layer.BackgroundColor = UIColor.FromRGBA(0.7f + 0.20f * norm, 0.7f, 0.7f, 0.40f + 0.6f * norm).CGColor;
    }

    /// <summary>
    /// Fades and enlarges the label over 0.2 s, then removes it and nulls the field, so the next
    /// show starts with a fresh label at full alpha and normal scale.
    /// </summary>
    public void menu_hint_pop()
    {
      menu_sel_animating = true;
      UIView.Animate(0.2, () => {
        menu_sel_view.Alpha = 0;
        menu_sel_view.Transform = CoreGraphics.CGAffineTransform.MakeScale(1.3f, 1.3f);
      }, () => {
        menu_sel_view.RemoveFromSuperview();
        menu_sel_view = null;
        menu_sel_animating = false;
      });
    }
  }

  /// <summary>
  /// Same hint-label logic as the Nav1 version, plus crosshair lines drawn over the view; target_ui
  /// holds every line added so that hide_target can remove them.
  /// </summary>
  public class MenuControllerGeo1Native
  {
    MenuControllerGeo1 controller;
    UIView vc_view;            // the size of the view we put it on
    UILabel menu_sel_view;
    bool menu_sel_animating = false;
    List<UIView> target_ui = new List<UIView>(); // targetting

    public MenuControllerGeo1Native(MenuControllerGeo1 controller)
    {
      this.controller = controller;
      vc_view = SceneVC.instance.View;
    }

    public void menu_hint_show(string text, int ypos, int cmd)
    {
      if (menu_sel_animating)
        return;
      if (menu_sel_view == null)
      {
        UILabel h = new UILabel();
        h.Frame = new CGRect(0, 0, 200, 44);
        h.TextAlignment = UITextAlignment.Center;
        h.Layer.CornerRadius = 10;
        vc_view.AddSubview(h);
        menu_sel_view = h;
      }
      menu_sel_view.Text = text;
      menu_sel_view.Center = new CGPoint(vc_view.Bounds.Width / 2, vc_view.Bounds.Height - ypos - 44 - 44 - 22);
      float norm = cmd / 3.0f;
      menu_sel_view.Layer.BackgroundColor = UIColor.FromRGBA(0.7f + 0.20f * norm, 0.7f, 0.7f, 0.40f + 0.6f * norm).CGColor;
    }

    public void menu_hint_pop()
    {
      menu_sel_animating = true;
      UIView.Animate(0.2, () => {
        menu_sel_view.Alpha = 0;
        menu_sel_view.Transform = CoreGraphics.CGAffineTransform.MakeScale(1.3f, 1.3f);
      }, () => {
        menu_sel_view.RemoveFromSuperview();
        menu_sel_view = null;
        menu_sel_animating = false;
      });
    }

    // create and manage cross-hairs on map
    public void show_target()
    {
      // Draws four 2-unit white bars around the view center, each stopping 50 from the center and
      // 30 from the edge. On a 1024x768 view the top bar spans y 30 to 334, the bottom y 434 to
      // 738, the left x 30 to 462 and the right x 562 to 994.
      UIView onv = vc_view;
      int th = 2;   // thickness
      int gap = 50; // distance from center
      int edge = 30;
      UIView newTop = new UIView();
      // On resize the top bar keeps its top edge and width fixed and stretches its height, with
      // flexible side margins so it stays centered.
      newTop.AutoresizingMask = (UIViewAutoresizing.FlexibleBottomMargin |
                                 UIViewAutoresizing.FlexibleHeight |
                                 UIViewAutoresizing.FlexibleLeftMargin |
                                 UIViewAutoresizing.FlexibleRightMargin);
      newTop.BackgroundColor = UIColor.White;
      newTop.Frame = new CGRect((onv.Frame.Width - th) / 2, edge, th, onv.Frame.Height / 2 - gap - edge);
      target_ui.Add(newTop);
      onv.AddSubview(newTop);

      UIView newBot = new UIView();
      newBot.AutoresizingMask = (UIViewAutoresizing.FlexibleHeight |
                                 UIViewAutoresizing.FlexibleLeftMargin |
                                 UIViewAutoresizing.FlexibleRightMargin |
                                 UIViewAutoresizing.FlexibleTopMargin);
      newBot.BackgroundColor = UIColor.White;
      newBot.Frame = new CGRect((onv.Frame.Width - th) / 2, onv.Frame.Height / 2 + gap, th, onv.Frame.Height / 2 - gap - edge);
      target_ui.Add(newBot);
      onv.AddSubview(newBot);

      UIView newLeft = new UIView();
      // The horizontal bars mirror that pattern: the left one keeps its left edge fixed and
      // stretches its width.
      newLeft.AutoresizingMask = (UIViewAutoresizing.FlexibleBottomMargin |
                                  UIViewAutoresizing.FlexibleTopMargin |
                                  UIViewAutoresizing.FlexibleWidth |
                                  UIViewAutoresizing.FlexibleRightMargin);
      newLeft.BackgroundColor = UIColor.White;
      newLeft.Frame = new CGRect(edge, (onv.Frame.Height - th) / 2, onv.Frame.Width / 2 - gap - edge, th);
      target_ui.Add(newLeft);
      onv.AddSubview(newLeft);

      UIView newRight = new UIView();
      newRight.AutoresizingMask = (UIViewAutoresizing.FlexibleBottomMargin |
                                   UIViewAutoresizing.FlexibleTopMargin |
                                   UIViewAutoresizing.FlexibleWidth |
                                   UIViewAutoresizing.FlexibleLeftMargin);
      newRight.BackgroundColor = UIColor.White;
      newRight.Frame = new CGRect(onv.Frame.Width / 2 + gap, (onv.Frame.Height - th) / 2, onv.Frame.Width / 2 - gap - edge, th);
      target_ui.Add(newRight);
      onv.AddSubview(newRight);
    }

    /// <summary>
    /// Removes every line added by earlier show_target calls and empties the list, so repeated show
    /// and hide pairs do not pile up views.
    /// </summary>
    public void hide_target()
    {
      foreach (UIView v in target_ui)
        v.RemoveFromSuperview();
      target_ui.Clear();
    }
      
  }

  // describe a selected tileset while we wait for gl to load it
  public class TilesetInfoVC : UIViewController
  {
    /// <summary>
    /// Static flag that is true between ViewWillAppear and ViewWillDisappear of a TilesetInfoVC.
    /// </summary>
    static public bool showing = false;
    private bool want_close;

    /// <summary>
    /// Called by the Done button with this controller, so it must be assigned before that button
    /// can be tapped.
    /// </summary>
    public Action<TilesetInfoVC> dismiss;
    public override void ViewDidLoad()
    {
      base.ViewDidLoad();
      // safe_read does not throw, so a missing or unreadable file shows the exception text in the
      // web view instead of the page.
      string html = TilesetInfoVC.safe_read(MainSpace.App.resource("tileset.htm"));
      var wv = new UIWebView(View.Bounds);
      wv.AutoresizingMask = (UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleHeight);
      wv.LoadHtmlString(html, null);
      View.AddSubview(wv);
      SettingsLib.GoldTitle(NavigationController);
    }

    public TilesetInfoVC() : base()
    {
    }

    /// <summary>
    /// Pushes a child with the same preferred content size so that a popover keeps its size.
    /// </summary>
    void Push(UIViewController vc)
    {
      vc.PreferredContentSize = this.PreferredContentSize;
      this.NavigationController.PushViewController(vc, true);
    }

    /// <summary>
    /// Must be called before the view appears, because buttonsBothBars reads want_close only in
    /// ViewWillAppear.
    /// </summary>
    public void show_close()
    {
      want_close = true;
    }
    
    /// <summary>
    /// Reads a whole text file, or only its last tail bytes when tail is positive and smaller than
    /// the length; for example, tail 100 on a 1000-byte file seeks to byte 900. FileShare.ReadWrite
    /// lets it open a file that another writer still holds. Any exception is returned as a string
    /// starting with "EXCEPTION " instead of being thrown.
    /// </summary>
    static public string safe_read(string fname, int head = 0, int tail = 0)
    {
      try
      {
        var s = new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        if (tail > 0 && s.Length > tail)
          s.Seek(s.Length - tail, SeekOrigin.Begin);
        var r = new StreamReader(s);
        return r.ReadToEnd();
      }
      catch (Exception e)
      {
        return "EXCEPTION " + e;
      }
    }

    public override void ViewWillAppear(bool animated)
    {
      base.ViewWillAppear(animated);
      showing = true;
      // The size is taken from ExtraUI.popover_size each time the view appears.
      PreferredContentSize = ExtraUI.popover_size;
      Title = "Understanding the Earth Tileset";
      buttonsBothBars();
    }

    void buttonsBothBars()
    {
      // No Done button is added unless show_close was called.
      if (!want_close)
        return;
      UIBarButtonItem b = new UIBarButtonItem("Done", UIBarButtonItemStyle.Plain,  null);
      b.Clicked += (object sender, EventArgs e) => {
        dismiss(this);
      };
      NavigationItem.RightBarButtonItems = new[] { b };
    }
    
    public override void ViewWillDisappear(bool animated)
    {
      showing = false;
      base.ViewWillDisappear(animated);
    }
  }
}
