/*
 * Holds the shared pan and zoom state of the scene, and sends iOS touches on the GL view either to
 * scene objects or to gesture handling. SceneView keeps static offsets and a scale; each setter or
 * delta broadcasts the location over WebSockets unless remote is true. SceneViewUI's HitTest, on
 * hitting the GL view where the scene reports an object, flags the touch and remembers that
 * object. The next TouchesBegan binds each touch to it, and later move, end and cancel events go
 * to that owner before the base class and gestures see them.
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Collections.Generic;
using Foundation;
using UIKit;
using MonoTouch.Dialog;
using OpenTK;
using OpenTK.Platform.iPhoneOS;
using CoreAnimation;
using CoreGraphics;
using MainSpace;
using OBLADOR;
using LordaRel.CS;

namespace MainSpace 
{
public class SceneView {
  public static int dx = 0;
  public static int dy = 0;
  public static double scale = 1.0;

  public static void setDxDy (int dxNew, int dyNew, bool remote) {
    // Setting the current values returns early, so an unchanged offset sends no location message.
    if (dxNew == dx && dyNew == dy) return;
    dx = dxNew;
    dy = dyNew;
    if (!remote) OBLADOR.WebSockets.sendLocation ();
  }
  public static void deltaDxDy (int dxNew, int dyNew, bool remote) {
    // A zero delta returns early; the scale methods have no such check, so deltaScale(1.0) still
    // broadcasts.
    if (dxNew == 0 && dyNew == 0) return;
    dx += dxNew;
    dy += dyNew;
    if (!remote) OBLADOR.WebSockets.sendLocation ();
  }
  public static void setScale (double dScaleNew, bool remote) {
    scale = dScaleNew;
    if (!remote) OBLADOR.WebSockets.sendLocation ();
  }
  public static void deltaScale (double dScale, bool remote) {
    // Scale compounds: from 1.0, two calls with 2.0 give 4.0.
    scale *= dScale;
    if (!remote) OBLADOR.WebSockets.sendLocation ();
  }
} // end SceneView

} // end Mainspace

namespace LordaRel.IOSLib
{
public class SceneViewUI : UIView
  {
  TouchGestures gestures;
  UIView touch_view;
  static bool mytouch = false;
  MView scene = null;
  MView myview = null; // myview is captured from last hit test and
                       // used until the end of touch sequence
  static CGPoint last_screen_coords;
  Stopwatch perfTimer = new Stopwatch();
  /// <summary>
  /// Maps a UITouch's hash code to one MTouch, so the same finger yields the same MTouch object
  /// across began, moved and ended events; touch_owners relies on that identity as its key.
  /// </summary>
  Dictionary<int, MTouch> currentTouches = new Dictionary<int, MTouch>();
  /// <summary>
  /// Holds the UITouch objects claimed for a scene object; while its count is nonzero, move, end
  /// and cancel events are forwarded to owners.
  /// </summary>
  Dictionary<NSObject, bool> mytouch_multi = new Dictionary<NSObject, bool>();
  Dictionary<MTouch, MView> touch_owners = new Dictionary<MTouch, MView>();

  public SceneViewUI () {
  }

  public void init_step2 () {
    GesturesInit ();
  }

  public override void LayoutSubviews () {
    base.LayoutSubviews ();
  }

  MTouch the_touch (NSSet touches) {
    var touch = touches.AnyObject as UITouch;
    CGPoint spt = touch.LocationInView (this);
    var tad = new MTouch (1, (float)spt.X, (float)spt.Y);
    return tad;
  }

  HashSet <MTouch> the_touches (NSSet touches) {
    var rv = new HashSet <MTouch> ();
    foreach (var n in touches) {
      var touch = n as UITouch;
      int hcode = touch.GetHashCode ();
      MTouch mtouch;
      if (currentTouches.ContainsKey (hcode)) {
        mtouch = currentTouches [hcode];
      } else {
        mtouch = new MTouch ();
        currentTouches [hcode] = mtouch;
      }
      var ptF = touch.LocationInView (this);
      mtouch.SetTouchInfo (hcode, (float)ptF.X, (float)ptF.Y);
      rv.Add (mtouch);
      OBLADOR.Log.imsg ("TOUCH N={0} {1}", rv.Count, n.GetHashCode ());
    }
    return rv;
  }




  public override void TouchesBegan (NSSet touches, UIEvent evt) {
    TouchMove.touched ();
    // The location is stored for every began touch, whether or not a scene object claimed it.
    store_location(touches.AnyObject as UITouch);
    if (mytouch) {
      Log.imsg ("TouchesBegan MYTOUCH - " + touch_desc (touches)); 
      HashSet <MTouch> hset = the_touches (touches);
      // myview and mytouch are both cleared, so a later touch is bound only after a fresh object
      // hit.
      MView view = myview;
      myview = null; // owner is in touch_owners
      foreach (var t in hset) {
        touch_owners.Add (t, view);
        view.TouchBegan (t, evt.Timestamp);
      }
      foreach (var nso in touches) {
        mytouch_multi.Add (nso, true);
      }
      mytouch = false;
    }
    Log.imsg ("TouchesBegan OUTER - " + touch_desc (touches)); 
    base.TouchesBegan(touches, evt);
    gestures.TouchesBegan (touches, evt);
  }  

  public override void TouchesMoved(NSSet touches, UIEvent evt) {
    perfTimer.Restart ();
    if (mytouch_multi.Count > 0) {
      Log.imsg ("TouchesMoved MYTOUCH - " + touch_desc (touches));
      HashSet <MTouch> hset = the_touches (touches);
      foreach (var t in hset) {
        // Touches that were not claimed when they began have no owner and are skipped.
        if (!touch_owners.ContainsKey (t)) {
          continue;
        }
        var owner = touch_owners [t];
        owner.TouchMoved (t, evt.Timestamp);
      }
    }
    base.TouchesMoved(touches, evt);
    gestures.TouchesMoved (touches, evt);
    Perf.stat_log ("touchesMovedK", perfTimer.ElapsedTicks);
  }
              

  public override void TouchesEnded (NSSet touches, UIEvent evt) {
    if (mytouch_multi.Count > 0) {
      Log.imsg ("TouchesEnded MYTOUCH - " + touch_desc (touches));
      HashSet <MTouch> hset = the_touches (touches);
      foreach (var t in hset) {
        if (!touch_owners.ContainsKey (t)) continue;
        var owner = touch_owners [t];
        owner.TouchEnded (t, evt.Timestamp);
        // The owner entry of an ended touch is removed here.
        touch_owners.Remove (t);
      }
      // Once every claimed touch has ended the count returns to zero, and events then reach only
      // the base class and gestures.
      foreach (var nso in touches) mytouch_multi.Remove (nso);
    } 
    Log.imsg ("TouchesEnded OUTER - " + touch_desc (touches));
    base.TouchesEnded (touches, evt);
    gestures.TouchesEnded (touches, evt);
  }

  public override void TouchesCancelled (NSSet touches, UIEvent evt) {
    if (mytouch_multi.Count > 0) {
      Log.imsg ("TouchesCancelled MYTOUCH - " + touch_desc (touches));
      HashSet <MTouch> hset = the_touches (touches);
      foreach (var t in hset) {
        if (!touch_owners.ContainsKey (t)) continue;
        var owner = touch_owners [t];
        // A cancelled touch is reported to its owner as TouchEnded, so the owner handles both
        // cases the same way.
        owner.TouchEnded (t, evt.Timestamp);
        touch_owners.Remove (t);
      }
      foreach (var nso in touches) mytouch_multi.Remove (nso);
    } else {
      Log.imsg ("TouchesCancelled OUTER - " + touch_desc (touches));
    }
    base.TouchesCancelled(touches, evt);
    gestures.TouchesCancelled (touches, evt);
  }
   
  //ios hit detection sux so this func is very useful.
  public override UIView HitTest (CGPoint pt2D, UIEvent uievent) {
    // The point is kept for the static HitObject, which tests against this last hit-test position.
    last_screen_coords = pt2D;
    if (scene == null) scene = SceneController.instance.view;
    UIView htview = base.HitTest(pt2D, uievent);
    // Only hits on the GL view are checked against scene objects; other subviews receive their
    // touches as usual.
    if (htview != SceneViewGL.instance) return htview;
    var my_view = scene.HitTest (pt2D, Coord.View2D_to_LL (pt2D), uievent.Timestamp);
    if (my_view == null) return htview;
    mytouch = true;
    myview = my_view;
    return this; // hittest should return this for multi-touch gestures
  }

  /// <summary>
  /// Tests the last hit-test point against scene objects with time 0.0, enables the object that was
  /// hit and reports whether there was one.
  /// </summary>
  public static bool HitObject (Vector2 location) {
    SceneOld view = SceneController.instance.view;
    CGPoint loc = last_screen_coords;
    var vec =  Coord.View2D_to_LL(loc);
    // get object hit
    var hit_view = view.HitObject (loc, vec, 0.0);
    if (hit_view == null) return false;
    hit_view.ObjectEnable ();
    return true;
  }


  public override bool PointInside (CGPoint point, UIEvent uievent) {
    bool rv = base.PointInside (point, uievent);
    return rv;
  }


  /// <summary>
  /// Builds a log string such as "touches=2:h1(v1):h2(v2)" from touch and view handles, with short
  /// forms for null and empty sets.
  /// </summary>
  public static string touch_desc (NSSet touches) {
    if (touches == null) {
      return "touches=null";
    }
    if (touches.Count == 0) {
      return "touches=0";
    }
    string rv = string.Format ("touches={0}", touches.Count);
    foreach (NSObject n in touches) {
      UITouch utouch = n as UITouch;
      rv = rv + ":" + utouch.Handle + "(" + utouch.View.Handle + ")";
    }
    return rv;
  }

  void GesturesInit () {
    touch_view = SceneVC.instance.glView;
    touch_view.UserInteractionEnabled = true;
    if (SceneViewGL.instance == null) return;
    gestures = new TouchGestures (SceneVC.instance.glView, SceneController.instance.touch_move, SceneVC.instance);
  }

  void store_location (UITouch touch) {
    CGPoint spt = touch.LocationInView (SceneVC.instance.glView);
    // Point coordinates are scaled to pixels before the surface intersection, e.g. (100, 50) at
    // scale 2 becomes (200, 100).
    var scrPt = new Vector2 ((float)spt.X, (float)spt.Y) * SceneController.ScreenScale;
    Vector3d circPt = TouchMove.instance.intersect_surface (scrPt);
    TouchSelect.instance.select_store_location (scrPt, circPt);
  }
} // end SceneViewUI
} // end LordaRel.IOSLib
