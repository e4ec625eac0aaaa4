/*
 * An OpenGL ES 2.0 view that draws each frame through a caller-supplied callback, then swaps
 * buffers and updates the status display. The constructor records the static instance, selects the
 * API, configures the layer and adds a fader image over the view. gl_view_init must then run once
 * the view size is known, to create the renderer and attach a depth buffer. When
 * flat_round_trigger is set, the next frame covers the view with a fading snapshot and switches
 * the scene between globe and flat projection.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using Foundation;
using UIKit;
using MonoTouch.Dialog;
using OpenTK;
using OpenTK.Graphics.ES20;
using OpenTK.Platform.iPhoneOS;
using CoreAnimation;
using CoreGraphics;
using ObjCRuntime;
using OpenGLES;
using LordaRel.CS;
using OBLADOR;
using QPointF = OpenTK.Vector2;

namespace LordaRel.IOSLib
{
[Register ("WorldViewGL")]
public class SceneViewGL : iPhoneOSGameView
{
  public DoRender render_cb;
  Stopwatch stopwatch = new Stopwatch();
  public GLRenderer glRenderer;
  UIImageView faderImage;

  public static EAGLContext g_context;
  public static SceneViewGL instance;
  public static bool flat_round_trigger = false;
  public static bool mini_trigger = false;

  [ExportAttribute("initWithFrame:")]
  public SceneViewGL (CGRect frame) : base(frame) {
    instance = this;
    Log.imsg ("ROT: WorldView construct");
    DecideApi ();
    LayerConfigure ();
    SetupInterfaceViews();
  }

  [ExportAttribute("layerClass")]
  public static Class LayerClass () {
    return new Class (typeof (CAEAGLLayer));
  }

  protected override void ConfigureLayer (CAEAGLLayer eaglLayer) {
    OBLADOR.Log.imsg ("");
    eaglLayer.Opaque = true;
  }

  protected override void OnLoad (EventArgs e) {
    base.OnLoad (e);
  }
  protected override void OnUnload (EventArgs e) {
    base.OnUnload (e);
  }
  protected override void OnVisibleChanged (EventArgs e) {
    base.OnVisibleChanged (e);
  }
  public void gl_view_init () {
    CreateRenderingEngine();
    SetupDepthBuffer();
    ClearDepthBuffer();
  }

  protected override void OnRenderFrame (FrameEventArgs e) {
    try {
    Render ();
    if (stopwatch.ElapsedMilliseconds > 1000) {
      // fps is taken from the duration of a single frame, at most about once a second; e.Time of
      // 0.02 s gives 50. The stopwatch is started in SetupInterfaceViews.
      SceneController.fps = (float)(1.0f / e.Time);
      stopwatch.Reset ();
      stopwatch.Start ();
    }
    } catch (Exception xe) {
      Log.imsg ("Render error:{0}", xe);
    }
  }

  private void LayerConfigure () {
    LayerRetainsBacking = true;
    LayerColorFormat = EAGLColorFormat.RGBA8;
    Layer.Opaque = true;
  }

  private void DecideApi () {
    ContextRenderingApi = EAGLRenderingAPI.OpenGLES2; 
  }

  private void CreateRenderingEngine () {
    glRenderer = new GLRenderer ();
  }

  //Final stage of setup after View size is known
  void SetupDepthBuffer () {
    uint depth_buf = 0;
    GL.GenRenderbuffers(1, out depth_buf);
    GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, depth_buf);
    // Storage is sized in pixels as view points times ScreenScale, e.g. a width of 320 at scale 2
    // gives 640.
    GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferInternalFormat.DepthComponent16,
                                      (int)(Size.Width * SceneController.ScreenScale),
                                      (int)(Size.Height * SceneController.ScreenScale));
    GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferSlot.DepthAttachment, RenderbufferTarget.Renderbuffer, depth_buf);
  }

  void ClearDepthBuffer () {
    GL.ClearDepth (1.0f);
    GL.Enable (EnableCap.DepthTest);
    GL.DepthFunc (DepthFunction.Lequal);
  }


  void Render () {
    MakeCurrent ();
    if (render_cb != null) {
      bool rendered;
      render_cb (out rendered);
    }
    if (flat_round_trigger == true) {
      // The trigger is cleared before the work, so one set of the flag gives one transition.
      flat_round_trigger = false;
      start_fade_transition ();
      var svc = SceneController.instance;
      // The camera is converted only when the chosen projection goes between globe and flat.
      if (SceneController.spherical != (SceneController.changed_projection == SCREEN_PROJECTION.SPHERICAL))
        svc.ToggleFlatRound ();
      svc.ApplyToScreenProjection ();
      svc.UpdateFlatRound ();
    } 
    SwapBuffers ();
    SceneVC.StatusRender ();
  }

  public void start_fade_transition () {
    // The snapshot is laid over the GL view at full opacity and fades to transparent over 0.8
    // seconds, hiding the projection switch beneath it.
    faderImage.Image = Facilities.snapshot (this);
    faderImage.Alpha = 1.0f;
    UIView.Animate ( 0.8, delegate
    {
        faderImage.Alpha = 0.0f;
    } );
  }

  public void SetupInterfaceViews () {
    faderImage = new UIImageView (Frame);
    AddSubview (faderImage);
    stopwatch.Start ();
  }


  public delegate void DoRender (out bool rendered);
} // end SceneViewGL
} // end LordaRel.IOSLib
