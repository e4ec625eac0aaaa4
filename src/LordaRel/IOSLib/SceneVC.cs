/*
 * Hosts a map-style GL scene inside a UIKit view controller, with a debug status panel and an
 * optional bottom timescale strip drawn over it. LoadView picks the root view, copies the screen
 * scale into SceneController statics and wires the status callbacks. setup_GL then builds the
 * SceneViewGL, starts it, creates the SceneController on its renderer, and adds the debug views on
 * top. Status text moves through static fields: callbacks store strings and set status_dirty, and
 * StatusRender rebuilds the labels later. The overlay toggles share three flags and the static
 * timescale views, which ShowTimescale and HideTimescale create and remove together.
 */
using System;

using CoreGraphics;
using Foundation;
using OpenTK;
using UIKit;
using System.Drawing;
using System.Timers;

using OBLADOR;
using FenneRo;

using LordaRel.XP;
using LordaRel.CS;


namespace LordaRel.IOSLib
{
    /// <summary>
    /// Register exposes the class to the Objective-C runtime as WorldVC, not SceneVC, so native
    /// lookups must use that name.
    /// </summary>
    [Register ("WorldVC")]
    public class SceneVC : UIViewController
    {
        /// <summary>
        /// Set by the constructor; ShowTimescale and other code add views to this instance's View
        /// through it.
        /// </summary>
        public static SceneVC instance = null;

        /// <summary>
        /// Created only when SceneController.dummy_glview is set; otherwise it stays null and
        /// StartAnimating skips it.
        /// </summary>
        EAGLView				glview_dummy              = null;
		/// <summary>
		/// Assigned in setup_GL, not in LoadView, so it is null until then; layout and
		/// start_fade_transition dereference it.
		/// </summary>
		public SceneViewGL		glView              = null;

        /// <summary>
        /// Created in fromVC2_ViewDidLoad, once the GL view has a renderer to pass in.
        /// </summary>
        public SceneController	sceneController     = null;

        /// <summary>
        /// The two labels and their panel are static so the static StatusRender and StatusUpdate
        /// can write them; ScreenCandySetup creates all three.
        /// </summary>
        static UILabel statusLine1Label = null;
        static UILabel statusLine2Label = null;
        static UIView debugArea = null;

        /// <summary>
        /// A non-null scrollView means the timescale strip is shown; the four native views below
        /// are created with it in ShowTimescale and cleared with it in HideTimescale.
        /// </summary>
        public static MScrollView scrollView = null;
        public static UIScrollView scrollViewNative = null;
        public static UIButton scrollViewNativeButton = null;
        public static UIView scrollViewNativeUnder = null;
        public static UIView scrollViewNativeOver = null;
        public ExtraUI extraUI = null;

        /// <summary>
        /// Exists only when SceneController.test_animate2 is set at ScreenCandySetup.
        /// </summary>
        public static NativeAnimatedView iv2 = null;

        /// <summary>
        /// Both are 0 / empty until the end of LoadView. For example, scale 2 on a 375x667 pt
        /// screen gives bounds of 750x1334 pixels.
        /// </summary>
        public float screen_scale = 0.0f;
        public CGRect screen_bounds = CGRect.Empty;

        bool once = false;

        /// <summary>
        /// Each construction replaces the static instance, so it refers to the most recently
        /// created controller.
        /// </summary>
        public SceneVC()
        {
            instance = this;
        }


        // -------------------------------------------------


        #region Sync Delegates

        public static string last_extra  = "";
        /// <summary>
        /// Together with last_extra, holds the newest text from the callbacks set in StatusSetup;
        /// StatusUpdate folds both into the status lines.
        /// </summary>
        public static string last_memory = "";

        #endregion


        #region UIView Overrides


        /// <summary>
        /// RetinaInit must run before RetinaSetup, because RetinaSetup copies the
        /// SceneController.ScreenScale that RetinaInit sets. ExtraUI receives this controller, so
        /// it is created only after the root view exists.
        /// </summary>
        public override void LoadView()
        {
            base.LoadView();

            // The dummy EAGLView becomes the whole root view, and no SceneViewUI is created in
            // this branch.
            if (SceneController.dummy_glview)
            {
                glview_dummy   = new EAGLView(CGRect.Empty);
                this.View      = glview_dummy;
            }
            else
            {
                // MultipleTouchEnabled lets the root view receive several simultaneous touches,
                // such as a two-finger pinch.
                this.View = new SceneViewUI();
				this.View.BackgroundColor		= UIColor.Clear;
				this.View.ContentScaleFactor	= UIScreen.MainScreen.Scale;
                this.View.MultipleTouchEnabled  = true;
            }

            RetinaInit();
            RetinaSetup(this.View);

            extraUI = new ExtraUI(this);
            // Only installs delegates; the labels they feed are created later in ScreenCandySetup.
            StatusSetup();

            // calc the real screen dimentions for glMesh internal rendering
            screen_scale  = (float)UIScreen.MainScreen.Scale;
            CGSize size   = UIScreen.MainScreen.Bounds.Size;
            // MainScreen bounds are in points, so multiplying by the scale gives pixel size. For
            // example, 1024x768 pt at scale 2 gives 2048x1536.
            screen_bounds = new CGRect(0, 0, size.Width * screen_scale, size.Height * screen_scale);
        }

        /// <summary>
        /// Starts only the views that exist now. If setup_GL has not created glView yet,
        /// StartAnimating skips it.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            StartAnimating();

            // Bounds are in points, so the stored viewport size is not multiplied by the screen
            // scale.
            SceneController.viewport_size_px = new ivec2(this.View.Bounds.Width, this.View.Bounds.Height);
            Log.imsg("ROT ViewLoad {0}", this.View.Bounds);

			recolor_status();
       }

        /// <summary>
        /// setup_GL calls this after adding glView, so the debug panel and status image are added
        /// later and sit above the GL view in subview order.
        /// </summary>
        public void ViewDidLoadLate()
        {
			ScreenCandySetup();
        }


		public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
        }
            
            
		public override void DidReceiveMemoryWarning()
        {
            base.DidReceiveMemoryWarning();
            Log.imsg("LOW MEMORY!");
        }


        public override void ViewDidUnload()
        {
            base.ViewDidUnload();
        }


        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);
        }

        /// <summary>
        /// Depends on ScreenCandySetup and setup_GL having run, since debugArea, the labels and
        /// glView are dereferenced without checks. With a width of 1024, the panel is at x 100 and
        /// 824 wide, and each label is at x 15 and 809 wide.
        /// </summary>
        public override void ViewWillLayoutSubviews()
        {
            base.ViewWillLayoutSubviews();

            CGRect r;

            // -- Debug info layout --

            r = this.View.Bounds;

            debugArea.Frame = new CGRect(100, 100, r.Width - 200, 45);

            statusLine1Label.Frame = new CGRect(15, 0,  r.Width - 215, 20);
            // The labels are 20 high at y 0 and y 22, so both fit inside the 45-high panel.
            statusLine2Label.Frame = new CGRect(15, 22, r.Width - 215, 20);

            // -- Menu Button Layout

            this.menuButtonLayout();

            // --- GL View Layout ---
            CGPoint center = new CGPoint(this.View.Bounds.Width / 2, this.View.Bounds.Height / 2);
            // Only the center is set, so the GL view keeps its square size from SizeInPt and stays
            // centered after rotation.
            glView.Center  = center;
        }


        /// <summary>
        /// Returns quietly until the menu controller and its button exist, so it is safe to call
        /// from every layout pass.
        /// </summary>
        public void menuButtonLayout()
        {
            MenuControllerGeo1 mcg = SceneController.instance.menuController;
            if (mcg == null)
                return;

            MButton menuButton          = mcg.menuButton;
            if (menuButton == null)
                return;

            CGRect r = this.View.Bounds;

            // The button is positioned only while its layer frame's X is 0. Once it has any other
            // X, later layouts leave its position alone.
            if (menuButton.main_mesh.layer_XFrame.X == 0)
                menuButton.main_mesh.layer_Position = new CGPoint(r.Width / 2, r.Height - menuButton.main_mesh.layer_Bounds.Height);

            if (scrollView != null)
            {
                if (scrollView.main_mesh.layer_XFrame.X == 0)
                {
                    // The strip starts at an x equal to the button's width and at the same height
                    // above the bottom as the button.
                    scrollView.main_mesh.layer_Position = new CGPoint(menuButton.main_mesh.layer_Bounds.Width, r.Height - menuButton.main_mesh.layer_Bounds.Height);

                    // With a width of 1024, the native scroll view is about 246.7 wide and its
                    // button sits at about 987 in content coordinates, four frame widths in. The
                    // content is 2048 wide, so the narrow frame scrolls horizontally across it.
                    float wr = (float)4.15;
                    if (scrollViewNative != null)
                    {
                        scrollViewNative.Frame          = new CGRect(0,                    r.Height - 100, r.Width / wr, 100);
                        scrollViewNative.ContentSize    = new CGSize(r.Width * 2, 100);
                        scrollViewNativeButton.Frame    = new CGRect(r.Width / wr * 4,     0,              100, 100);
                        // The under and over views span the full width in the same 100-high bottom
                        // band as the scroll view.
                        scrollViewNativeOver.Frame      = new CGRect(0,                    r.Height - 100, r.Width,  100);
                        scrollViewNativeUnder.Frame     = new CGRect(0,                    r.Height - 100, r.Width,  100);
                    }
                }
            }
        }
        

        public override void DidRotate(UIInterfaceOrientation fromInterfaceOrientation)
        {
            base.DidRotate(fromInterfaceOrientation);
        }

        #endregion


        #region Setup Methods

        /// <summary>
        /// Builds the debug panel (hidden according to SceneController.debug_hide), its two status
        /// labels, a 20 pt status image across the top, and, when test_animate2 is set, a
        /// translucent test view.
        /// </summary>
        private void ScreenCandySetup()
        {
            debugArea = new UIView();
            debugArea.BackgroundColor   = UIColor.FromRGBA(0.8f, 0.8f, 0.8f, 0.7f);
            debugArea.AutoresizingMask  = UIViewAutoresizing.FlexibleBottomMargin;
            debugArea.Hidden            = SceneController.debug_hide;
            View.AddSubview(debugArea);

            UILabel t;

            t = new UILabel();
            t.AutoresizingMask      = UIViewAutoresizing.FlexibleWidth;
            t.TextColor             = UIColor.Black;
            t.BackgroundColor       = UIColor.Clear;
            t.Text                  = "Scale 10:1";
            debugArea.AddSubview(t);

            // The static reference is what StatusUpdate and show_menu_scale write to.
            statusLine1Label        = t;


            t = new UILabel();
            t.AutoresizingMask      = UIViewAutoresizing.FlexibleWidth;
            t.TextColor             = UIColor.Black;
            t.BackgroundColor       = UIColor.Clear;
            t.Text                  = "xxx";
            debugArea.AddSubview(t);

            statusLine2Label        = t;

            UIImageView tStatus = new UIImageView();
            tStatus.Image = UIImage.FromFile("grayscale.png");
            // The width is taken from View.Frame now, and FlexibleWidth keeps it matching later
            // width changes.
            tStatus.Frame = new CGRect(0, 0, View.Frame.Width, 20);
            tStatus.AutoresizingMask = UIViewAutoresizing.FlexibleWidth;
            View.AddSubview(tStatus);


            if (SceneController.test_animate2)
            {
                // Also stored in nv, so logNative reports this view. The log calls between steps
                // record frame, bounds and center after each change.
                iv2 = new NativeAnimatedView();
                nv  = iv2;
                iv2.AutoresizingMask    = UIViewAutoresizing.FlexibleTopMargin;

                logNative("1");
                iv2.Frame               = new CGRect(100, 100, 200, 200);
                logNative("2");
                // With the anchor at (0,0), the position sets the top-left corner, so the view's
                // corner lands at (100,100).
                nv.Layer.AnchorPoint    = new CGPoint(0, 0);
                logNative("3");
                nv.Layer.Position       = new CGPoint(100, 100);
                logNative("4");
                iv2.Image               = UIImage.FromFile("grid256.png");
                iv2.Alpha               = (float)0.4;
                // Turning interaction off lets touches pass through to the scene beneath.
                iv2.UserInteractionEnabled = false;
                View.AddSubview(iv2);
            }
        }


        /// <summary>
        /// Logs the view's frame, bounds and center from the static nv. It then logs the
        /// presentation layer's geometry if that layer exists, which shows in-flight values during
        /// an animation; otherwise it logs the model layer's geometry.
        /// </summary>
        public static void logNative(string txt)
        {
            Log.imsg("{0}", txt + " V  f=" + nv.Frame.ToString() + 
                           " b=" + nv.Bounds.ToString() + 
                           " c=" + nv.Center.ToString()
                );

            if (nv.Layer.PresentationLayer != null)
            {
                Log.imsg("{0}", txt + "  P  f=" + nv.Layer.PresentationLayer.Frame.ToString() + 
                               " b=" + nv.Layer.PresentationLayer.Bounds.ToString() + 
                               " p=" + nv.Layer.PresentationLayer.Position.ToString() + 
                               " a=" + nv.Layer.PresentationLayer.AnchorPoint.ToString()
                    );
            }
            else
            {
                Log.imsg("{0}", txt + "  L  f=" + nv.Layer.Frame.ToString() + 
                               " b=" + nv.Layer.Bounds.ToString() + 
                               " p=" + nv.Layer.Position.ToString() + 
                               " a=" + nv.Layer.AnchorPoint.ToString()
                    );
            }
        }


        public static void show_menu_scale(bool show, bool animate)
        {
            // The menu controller and its button must exist, as neither is checked for null here.
            MButton menuButton  = SceneController.instance.menuController.menuButton;

            // With animate false, the show flag is ignored and both views are hidden at once.
            if (!animate)
            {
                menuButton.Alpha            = 0;
                statusLine1Label.Alpha      = 0;
                return;
            }

            if (show)
            {
                // A 0.2-second fade; the completion handler only logs.
                UIView.Animate(
                    0.2, 
                    () => 
                    {
                        menuButton.Alpha            = 1;
                        statusLine1Label.Alpha      = 1;
                    }, 
                    () => 
                    {
                        Log.imsg("Ani Done");
                    });
            }
            else
            {
                UIView.Animate(
                    0.2, 
                    () => 
                    {
                        menuButton.Alpha            = 0;
                        statusLine1Label.Alpha      = 0;
                    }, 
                    () => 
                    {
                        Log.imsg("Ani Done");
                    });
            }
        }

        /// <summary>
        /// Flips the global debug_hide flag, which ScreenCandySetup also reads when it first
        /// creates the panel.
        /// </summary>
        public void toggle_status()
        {
            SceneController.debug_hide  = !SceneController.debug_hide;
            debugArea.Hidden            = SceneController.debug_hide;
        }


		public  void recolor_status()
		{
			UIStatusBarStyle ss = UIApplication.SharedApplication.StatusBarStyle;

			// Default style (dark status text) is used while a chart is shown, and LightContent
			// otherwise, with an animated change.
			if (SceneController.showChart)
            {
    			UIApplication.SharedApplication.SetStatusBarStyle(UIStatusBarStyle.Default, true);
            }
			else
            {
    			UIApplication.SharedApplication.SetStatusBarStyle(UIStatusBarStyle.LightContent, true);
            }
		}


        #region Rotation & Screen Candy

		// ios6 style per-view Rotation Candy
		 
        [Obsolete("Deprecated in iOS6. Replace it with both GetSupportedInterfaceOrientations and PreferredInterfaceOrientationForPresentation")]
        public override bool ShouldAutorotateToInterfaceOrientation(UIInterfaceOrientation toInterfaceOrientation)
        {
            bool can_rotate = true;
            return can_rotate;
        }


        /// <summary>
        /// Rotation is always allowed; GetSupportedInterfaceOrientations below sets which
        /// orientations apply.
        /// </summary>
        public override bool ShouldAutorotate()
        {
            bool can_rotate = true;
            return can_rotate;
        }


		public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations()
		{
			// All four orientations, so the layout code above must handle both portrait and
			// landscape bounds.
			UIInterfaceOrientationMask om = UIInterfaceOrientationMask.Portrait | UIInterfaceOrientationMask.PortraitUpsideDown | UIInterfaceOrientationMask.LandscapeLeft | UIInterfaceOrientationMask.LandscapeRight;
			return om;
		}

        #endregion
        
        #endregion


        /// <summary>
        /// ScreenScale is the device scale when use_retina is set, otherwise 1. view_max_px is the
        /// longer screen side times that scale. For example, 768x1024 pt at scale 2 gives 2048. The
        /// same scale goes to GLMesh.screen_scale.
        /// </summary>
        public static void RetinaInit()
        {
            if (SceneController.use_retina)
                SceneController.ScreenScale = (float) UIScreen.MainScreen.Scale;
            else
                SceneController.ScreenScale = 1.0f;
            
            double cw = UIScreen.MainScreen.Bounds.Width;
            double ch = UIScreen.MainScreen.Bounds.Height;
            double dmax = System.Math.Max(cw, ch);
            double dmin = System.Math.Min(cw, ch);
        
            // Convert.ToInt32 rounds to the nearest integer rather than truncating.
            int imax = Convert.ToInt32(dmax);
            SceneController.view_max_px      = (int)(imax * SceneController.ScreenScale);

            GLMesh.screen_scale = SceneController.ScreenScale;

            Log.imsg("GLView size={0}px ScreenScale={1}", 
                     SceneController.view_max_px,
                     SceneController.ScreenScale);
        }


        /// <summary>
        /// Used for both the root view and the GL view, so both render at the same
        /// ContentScaleFactor.
        /// </summary>
        public static void RetinaSetup(UIView view)
        {
            view.ContentScaleFactor = SceneController.ScreenScale;
        }



        // -------------------------------------------------
		// Driving animation

        #region OpenGL

        public void StartTkAnimation()
        {
            // Does nothing unless tk_animate is set; Run(60.0) asks the GL view for 60 updates per
            // second.
            if (!SceneController.tk_animate)
                return;

            if (glView != null)
                glView.Run(60.0);
        }


        #endregion

        private static int lastStatus = 0;

        public static bool status_dirty = false;

        /// <summary>
        /// Returns at once while clib.time() still equals the value from the last refresh, so the
        /// labels change at most once per distinct time value.
        /// </summary>
        public static void StatusRender()
        {
            int sec = clib.time();
            if (sec == lastStatus)
                return;
            lastStatus = sec;

            StatInfo msi = SceneController.instance.st.stat_info();
            statusLine2Label.Text = (
                    msi.updateTime + "   " + msi.renderTime + " " + msi.extraText
                );

            if (status_dirty)
            {
                StatusUpdate();
                status_dirty = false;
            }
        }

        /// <summary>
        /// update_n counts calls during the current time value, and update_l keeps the finished
        /// count. For example, three calls while update_t is 100 and one at 101 give update_l = 4,
        /// because the counter is bumped before the change is detected; the count then restarts at
        /// 0.
        /// </summary>
        static int  update_t = 0;
        static int  update_n = 0;
        static int  update_l = 0;

        public static void StatusUpdate()
        {
            update_n++;
            if (update_t != clib.time())
            {
                update_l = update_n;
                update_t = clib.time();
                update_n = 0;
            }

            string t;
            // Byte counts are divided twice by 1024 to give megabytes. For example, 52428800 bytes
            // shows as 50.0MB.
            if (SceneController.log_mem)
            {
                System.Diagnostics.Process proc = System.Diagnostics.Process.GetCurrentProcess();
                t = string.Format("{0} | GC={1:F1}MB PRCC={2:F1}MB", 
                    last_memory, 
                    System.GC.GetTotalMemory(false)/1024.0/1024.0,
                    proc.PrivateMemorySize64/1024.0/1024.0);
            }
            else
            {
                // Without log_mem, the costly process query is skipped and placeholder text fills
                // both fields.
                t = string.Format("{0} | GC={1:F1} PRCC={2}", 
                    last_memory, 
                    "too_slow",
                    "too_slow");
            }
            WebStatus.log_status("Memory", t);

            string z = "";
            // iPad only: Z is display_scale, and L is 1 + sqrt(display_scale). For example, a
            // display_scale of 16 gives an L computed from 5.
            if (OBLADOR.XEnv.idiomIsPad)
                z = String.Format(" [Z={0:F0} L={1}]",
                            MathStd.format_scale((float) TouchMove.instance.display_scale),
                            MathStd.format_scale((float)(1 + Math.Sqrt(TouchMove.instance.display_scale))));                       

            // Builds the navigation scale, the optional iPad part, the extra text, fps and the
            // per-frame counters, followed by update_l.
            string t1 = string.Format("Scale 1:{0}{1} {2} fps={3:0} dpf={4} ({5}) t/l={6}/{7} lbl={8} [{9}]",
                            MathStd.format_scale((float) TouchMove.instance.navigation_scale),
                            z,
                            last_extra,
                            SceneController.fps,
                            SceneController.dpf,
                            SceneController.dtpf,
                            SceneController.tpf,
                            SceneController.lpf,
                            "?",
                            update_l
                       );
            WebStatus.log_status("FPS", t1);

            // Both strings always go to WebStatus, but the label shows only one of them, chosen by
            // log_mem.
            statusLine1Label.Text = (SceneController.log_mem ? t : t1);

        }


        /// <summary>
        /// The delegates only store the text and set status_dirty. The labels change later, on the
        /// next StatusRender that passes its time check.
        /// </summary>
        private void StatusSetup()
        {
            // log_memory_view_bind
            Dbg.cb_log_memory = delegate(string txt)
            {
                last_memory     = txt;
                status_dirty    = true;
            };

            TouchMove.cb_log_extra = delegate(string txt)
            {
                last_extra = txt;
                status_dirty = true;
            };
        }




        public void touch_mgesture(string g)
        {
            // Gesture names are matched exactly, and unknown names do nothing in this chain.
            if (g == "triangle")
            {
                Log.imsg("triangle");
            }
            else if (g == "V")
            {
                // Flips the projection: spherical becomes Mercator and anything else becomes
                // spherical. flat_round_trigger tells the GL view to act on the change.
                SceneController.changed_projection = SceneController.spherical ? SCREEN_PROJECTION.MERCATOR : SCREEN_PROJECTION.SPHERICAL;
                SceneViewGL.flat_round_trigger = true;
            }
            else if (g == "C")
            {
                extraUI.ShowMenu();
            }

            // Runs after any gesture, including unrecognized ones, whenever the trainer is
            // showing.
            if (GestureVC.showing)
            {
                extraUI.TrainerHide();
            }
        }


        public void StartAnimating()
        {
            if (glview_dummy != null)
                glview_dummy.StartAnimating();

            if (glView != null)
                StartTkAnimation();
        }


        /// <summary>
        /// Creates the GL view and, through fromVC2_ViewDidLoad, the SceneController bound to its
        /// renderer. It then adds the GL view, lays the debug views over it, and finally runs the
        /// root view's second init step. Reading this.View first makes sure LoadView has run.
        /// </summary>
        public void setup_GL(UIWindow window)
        {
            SceneViewUI sview  = (this.View as SceneViewUI);
            glView = fromVC2_LoadView();

            fromVC2_ViewDidLoad();

            this.View.AddSubview(glView);

            this.ViewDidLoadLate();

            sview.init_step2();
        }


        public SceneViewGL fromVC2_LoadView()
        {
            // The GL view is a square of SizeInPt points per side. With gl_overlays set, it is
            // made non-opaque and clear so views behind it show through.
            float uisize = SceneController.SizeInPt();

            SceneViewGL glv = new SceneViewGL(new CGRect(0f, 0f, uisize, uisize));
            RetinaSetup(glv);
			if (SceneController.gl_overlays)
			{
				glv.Opaque				= false;
				glv.BackgroundColor		= UIColor.Clear;
			}
            glv.UserInteractionEnabled  = false;           // don't steal touch from SceneVC
            return glv;
        }

        public void fromVC2_ViewDidLoad()
        {
            // Run is called before gl_view_init, and SceneController is constructed only after
            // gl_view_init, because it is given glRenderer.
            glView.Run(60.0);

            glView.gl_view_init();
            sceneController                 = new SceneController(glView.glRenderer);
            // The scene gets the size in pixels: frame points times ScreenScale. For example, 1024
            // pt at scale 2 gives 2048.
            sceneController.Init((int)(glView.Frame.Width  * SceneController.ScreenScale),
                                 (int)(glView.Frame.Height * SceneController.ScreenScale));
            
            // Every GL frame now calls sceneController.DrawScene. The context is also published in
            // statics for code that needs it outside this view.
            glView.render_cb                = new SceneViewGL.DoRender(sceneController.DrawScene);
            SceneViewGL.g_context           = glView.EAGLContext;

            XGL.view                        = glView;
            XGL.main_context                = glView.EAGLContext;
        }

        public void start_fade_transition()
        {
            glView.start_fade_transition();
        }

        /// <summary>
        /// The pixel size computed in LoadView, as an ivec2.
        /// </summary>
        public ivec2 screen_bounds_ivec
        {
            get
            {
                ivec2 r = new ivec2(screen_bounds.Width, screen_bounds.Height);
                return r;
            }
        }

        /// <summary>
        /// Each toggle calls HideOverlays before setting its own flag, so at most one of these is
        /// true at a time.
        /// </summary>
        bool showingWeather = false;
        bool showingRoutes = false;
        bool showingPublishers = false;

        /// <summary>
        /// A second call while weather is shown only hides it. Otherwise any other overlay is
        /// cleared, the timescale strip is shown, and the scene controller is told to rebuild its
        /// layers with the weather overlay.
        /// </summary>
        public void ToggleWeather()
        {
            if (showingWeather)
            {
                HideOverlays();
            }
            else
            {
                HideOverlays();

                showingWeather = true;
                ShowTimescale();
                SceneController.showOverlay = true;
                SceneController.overlayType = LAYER_TYPE.WEATHER;
                SceneController.trigger_relayer();
                SceneController.trigger_reembelish ();

                AnimateViewPort(0, () => 
                {

                });
            }
        }


        /// <summary>
        /// Same pattern as ToggleWeather, using the tiled overlay with tile source 5.
        /// </summary>
        public void ToggleRoutes()
        {
            if (showingRoutes)
            {
                HideOverlays();
            }
            else
            {
                HideOverlays();

                showingRoutes = true;
                ShowTimescale();
                SceneController.showOverlay = true;
                SceneController.overlayType = LAYER_TYPE.TILED;
                SceneController.overlayTileSource = 5;
                SceneController.trigger_relayer();
                SceneController.trigger_reembelish ();
            }
        }

        /// <summary>
        /// Same pattern as ToggleRoutes, but with tile source 6.
        /// </summary>
        public void ToggleChartPublishers()
        {
            if (showingPublishers)
            {
                HideOverlays();
            }
            else
            {
                HideOverlays();

                showingPublishers = true;
                ShowTimescale();
                SceneController.showOverlay = true;
                SceneController.overlayType = LAYER_TYPE.TILED;
                SceneController.overlayTileSource = 6;
                SceneController.trigger_relayer();
                SceneController.trigger_reembelish ();
            }
        }

        /// <summary>
        /// Both branches leave showChart true and only flip want_pilot. The chart file is requested
        /// through refolio_trigger only when pilot mode is turned on.
        /// </summary>
        public void TogglePilot()
        {
            if (Charting.want_pilot)
            {
                SceneController.showChart  = true;

                Charting.want_pilot = false;
            }
            else
            {
                SceneController.showChart  = true;

                Charting.want_pilot = true;
                Background.refolio_trigger("chart_03SPPC1998.kap");
            }
        }

        /// <summary>
        /// Each active flag hides the timescale, if one is shown.
        /// </summary>
        public void HideOverlays()
        {
            if (showingWeather)
            {
                showingWeather = false;
                HideTimescale();
                SceneController.showOverlay = false;
                
            }

            if (showingRoutes)
            {
                showingRoutes = false;
                HideTimescale();
                SceneController.showOverlay = false;
            }

            if (showingPublishers)
            {
                showingPublishers = false;
                HideTimescale();
                SceneController.showOverlay = false;
            }
        }


        /// <summary>
        /// True while any of the three overlay toggles is active.
        /// </summary>
        public bool showingAnOverlay()
        {
            return (showingWeather || showingRoutes || showingPublishers);
        }


        bool viewNewAnimating = false;

        public void AnimateViewPort(float delta, Action cb)
        {
        }
        

        /// <summary>
        /// Set to iv2 in ScreenCandySetup and read by logNative. The local nv declared in
        /// ShowTimescale is a separate variable and never changes this field.
        /// </summary>
        public static UIView nv = null;


        /// <summary>
        /// Whether scrollView is null is the on/off state; the menu button slides up by 100 when
        /// the strip opens and back down when it closes, if it sits above its rest.
        /// </summary>
        public void ToggleTimescale()
        {
            MenuControllerGeo1 mcg = SceneController.instance.menuController;
            
            // -- Timescale --
            if (scrollView == null)
            {
                ShowTimescale();
                mcg.AnimateMenuButton(-100, () => {});
            }
            else
            {
                // The button slides back down by 100 only if it sits above its rest height. For
                // example, with a view height of 768 and a button height of 88, the rest is 680,
                // so a button at 580 moves down.
                if (mcg.menuButton.main_mesh.layer_Position.Y < View.Bounds.Height - mcg.menuButton.main_mesh.layer_Bounds.Height)
                    mcg.AnimateMenuButton( 100, () => {});
                HideTimescale();
                SceneController.showOverlay = false;
                // The flags are cleared directly because the strip was already removed above, so
                // HideOverlays is not needed.
                showingWeather = showingRoutes = showingPublishers = false;
            }
        }


        public void ShowTimescale()
        {
            // One strip at most: a strip already shown is replaced.
            HideTimescale();

            int uisize = (int) 44 /* Artwork size */;

            // background darken
            UIView vtd = new UIView();
            vtd.AutoresizingMask    = UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleTopMargin;
            vtd.BackgroundColor     = UIColor.Black;
            vtd.Alpha               = (float) 0.5;
            instance.View.Add(vtd);
            
            // scroll view
            UIScrollView sv = new UIScrollView();
            sv.AutoresizingMask   = UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleTopMargin;
            sv.BackgroundColor    = UIColor.FromRGBA(1, 0, 0, (float) 0.5);
            sv.UserInteractionEnabled = true;
            // ClipsToBounds is off so the button, placed about four frame widths into the content,
            // can still draw outside the scroll view's frame.
            sv.ClipsToBounds      = false;
            sv.PagingEnabled      = true;
            instance.View.Add(sv);
            
            UIButton cb = new UIButton(UIButtonType.Custom);
            cb.SetBackgroundImage(UIImage.FromFile("menu.png"), UIControlState.Normal);
            cb.UserInteractionEnabled = true;
            // The button closes the strip through ToggleTimescale, which also removes this button.
            cb.TouchUpInside += (object o, EventArgs e) =>
            {
              ToggleTimescale();
            };
            sv.AddSubview(cb);
            
            // -- Gesture Pan2Bounce
            UIView nv = new UIView();
            nv.AutoresizingMask = UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleTopMargin;
            // Moving the scroll view's pan recognizer onto the full-width view lets pans anywhere
            // in that band drive the scroll view. The band is inserted below sv.
            nv.AddGestureRecognizer(sv.PanGestureRecognizer);
            instance.View.InsertSubviewBelow(nv, sv);

            scrollViewNativeUnder   = vtd;

            scrollViewNativeButton  = cb;
            scrollViewNative        = sv;
            scrollViewNativeOver    = nv;

        
            // The GL-side strip starts as an 88x88 square, twice the artwork size, and is then
            // stretched by its align mask.
            float w = uisize * 2, h = uisize * 2;
            
            MScrollView v = new MScrollView(new CoreGraphics.CGRect(0f, 0f, w, h));
            v.touch_size = 1.0f;
            v.touch_active = true;
        
            v.apply_images("menu_blank.png", "menu_plain.png", "menu_blank_move.png", 
                            1.00f, 
                            1.00f);
            v.scene_update();
            // Aligned to the left, right and bottom edges, so it spans the width along the bottom.
            v.main_mesh.align_mask = GLMesh.AlignMaskRight | GLMesh.AlignMaskLeft | GLMesh.AlignMaskBottom;
            v.main_mesh.tag = 100 + 40 + 2;
            // The gesture follows horizontal movement only, in tracking mode.
            v.gesture.track_horiz = true;
            v.gesture.track_only  = true;
            // A tap on the strip clears the overlays, which also hides this strip through
            // HideTimescale.
            v.TouchUpInside = delegate(MScrollView o)
            {
                HideOverlays();
            };


            // Added to the scene's hud layer rather than to the UIKit view hierarchy, so it is
            // drawn by the GL scene.
            SceneController.instance.view.hud_layer.AddSubview(v);
            scrollView = v;
        }


        /// <summary>
        /// Does nothing while no strip is shown; the native views are removed together, because
        /// ShowTimescale always creates all three at the same time.
        /// </summary>
        public void HideTimescale()
        {
            if (scrollView == null)
                return;
            scrollView.RemoveFromSuperview();
            scrollView = null;
            if (scrollViewNative != null)
            {
                scrollViewNativeUnder.RemoveFromSuperview();
                scrollViewNativeUnder = null;
                scrollViewNative.RemoveFromSuperview();
                scrollViewNative = null;
                scrollViewNativeOver.RemoveFromSuperview();
                scrollViewNativeOver = null;
            }
        }


        /// <summary>
        /// Forwards to Log.imsg, so the text is treated as its format string.
        /// </summary>
        public void NSLog(string txt)
        {
            Log.imsg (txt);
        }


        /// <summary>
        /// Exercises SQLite through a database file under the app data path. The local flags choose
        /// the path: with Create and Normal false and Tiled true, only the ChartTable queries and
        /// the close run.
        /// </summary>
        public void TestStuff()
        {
            bool Create = false;
            bool Normal = false;
            bool Tiled  = true;

            Log.imsg("SQL Test");

            // Documents folder
            var docFolder = MainSpace.App.data_path;
            string dbPath  = docFolder + "/Library/feature_db.sqlite";

            Log.imsg ("FNAME = {0}", dbPath);

            // Create a new database
            if (Create)
            {
                // Deleting the file first means the tables created below start empty.
                if (System.IO.File.Exists(dbPath))
                    System.IO.File.Delete(dbPath);
            }

            SQLite.sqlite3.Result r;
            var OK           = SQLite.sqlite3.Result.OK;
            var SQLITE_ROW   = SQLite.sqlite3.Result.Row;


            // Open database
            IntPtr db;
            // A failed open is only logged, and the later calls still use the returned handle.
            r = SQLite.sqlite3.open(dbPath, out db);
            if (r != OK)
            {
                NSLog ("DB open failed");
            }
            else
            {
                NSLog ("DB open success");
            }

            string sql, name;


            if (Normal)
            {
                name = "SecondTable";

                sql = String.Format ("create table {0}(rollNo integer, name text)", name);
                r = SQLite.sqlite3.exec (db, sql);
                if (r != OK) {
                    NSLog ("DB create failed");
                }
                else
                {
                    NSLog ("DB create success");
                }


                sql = "INSERT INTO SecondTable(rollNo, name) VALUES(42, 'Foobar')";
                r = SQLite.sqlite3.exec (db, sql);
                if (r != OK) {
                    NSLog ("DB insert failed");
                }
                else
                {
                    NSLog ("DB insert success");
                }

                IntPtr digit;
                sql = "SELECT COUNT(*) FROM SecondTable";
                // A length of -1 makes SQLite read the SQL up to its terminator. The step loop
                // keeps the last row's first column, and finalize then releases the statement.
                r = SQLite.sqlite3.prepare_v2(db, sql, -1, out digit, IntPtr.Zero);
                if (r != OK)
                {
                    NSLog ("ERROR reading table");
                }
                else
                {
                    int num = 0;
                    while (SQLite.sqlite3.step(digit) == SQLITE_ROW)
                    {
                        num = SQLite.sqlite3.column_int(digit, 0);
                    }
                    SQLite.sqlite3.finalize(digit);
                    NSLog(String.Format("FOUND {0} rows", num));
                }
            }


            if (Tiled)
                // Tiled Sqlite
            {
                name = "ChartTable";

                if (Create)
                {
                    // An R*Tree virtual table holding an id and a min/max range on each of two
                    // axes.
                    sql = String.Format("CREATE VIRTUAL TABLE {0} USING rtree(id, minX, maxX, minY, maxY);", name);
                    r = SQLite.sqlite3.exec (db, sql);
                    if (r != OK) {
                        NSLog ("DB create failed");
                    }
                    else
                    {
                        NSLog ("DB create success");
                    }
                

                    sql = String.Format("INSERT INTO {0} VALUES( 1, -80.7749, -80.7747, 35.3776, 35.3778 );", name);
                    r = SQLite.sqlite3.exec (db, sql);
                    if (r != OK) {
                        NSLog ("DB insert failed");
                    }
                    else
                    {
                        NSLog ("DB insert success");
                    }
                

                    sql = String.Format("INSERT INTO {0} VALUES( 2, -81.0, -79.6, 35.0, 36.2 );", name);
                    r = SQLite.sqlite3.exec (db, sql);
                    if (r != OK) {
                        NSLog ("DB insert failed");
                    }
                    else
                    {
                        NSLog ("DB insert success");
                    }

                    // Inserts 10000 boxes inside one exclusive transaction, each shifted by 0.001
                    // on every bound. After i steps, x0 is about -81 + 0.001·i, and the last id is
                    // 10002.
                    int trans       = 10000;

                    float stepsize  = 0.001f;
                    int index       = 2;
                
                    NSLog("DB insert transaction begin (%d)");
                    SQLite.sqlite3.exec(db, "BEGIN EXCLUSIVE TRANSACTION");
                
                    float x0 = -81, x1 = -79.6f, y0 = 35, y1 = 36.2f;
                    
                    for (int i = 0; i < trans; i++)
                    {
                        index++;
                        x0 += stepsize;
                        x1 += stepsize;
                        y0 += stepsize;
                        y1 += stepsize;

                        sql = String.Format("INSERT INTO {0} VALUES( {1}, {2}, {3}, {4}, {5} );", name, index, x0, x1, y0, y1);
                        r = SQLite.sqlite3.exec (db, sql);
                        if (r != OK) {
                            NSLog ("DB insert failed");
                            // Stops at the first failed insert, and COMMIT is still attempted
                            // afterwards.
                            break;
                        }
                    }

                    NSLog("DB insert transaction end (%d)");
                    if (SQLite.sqlite3.exec(db, "COMMIT TRANSACTION") != OK)
                    {
                        NSLog("SQL Error: %s");
                    }
                }

                IntPtr digit;
                sql = String.Format("SELECT COUNT(*) FROM {0} WHERE id=1;", name);
                r = SQLite.sqlite3.prepare_v2(db, sql, -1, out digit, IntPtr.Zero);
                if (r != OK)
                {
                    NSLog ("ERROR reading table");
                }
                else
                {
                    int num = 0;
                    while (SQLite.sqlite3.step(digit) == SQLITE_ROW)
                    {
                        num = SQLite.sqlite3.column_int(digit, 0);
                    }
                    SQLite.sqlite3.finalize(digit);
                    Log.imsg("FOUND {0} rows", num);
                }

                // Counts boxes lying entirely inside the query rectangle. Box 1, spanning about
                // -80.7748 and 35.3777, qualifies; box 2, reaching -79.6, does not.
                sql = String.Format("SELECT COUNT(id) FROM {0} WHERE minX>=-81.08 AND maxX<=-80.58 AND minY>=35.00  AND maxY<=35.44;", name);
                r = SQLite.sqlite3.prepare_v2(db, sql, -1, out digit, IntPtr.Zero);
                if (r != OK)
                {
                    NSLog ("ERROR reading table");
                }
                else
                {
                    int num = 0;
                    while (SQLite.sqlite3.step(digit) == SQLITE_ROW)
                    {
                        num = SQLite.sqlite3.column_int(digit, 0);
                    }
                    SQLite.sqlite3.finalize(digit);
                    Log.imsg("FOUND {0} rows", num);
                }

                // Counts boxes that overlap the rectangle, so box 2 is counted here as well as box
                // 1.
                sql = String.Format("SELECT COUNT(id) FROM {0} WHERE maxX>=-81.08 AND minX<=-80.58 AND maxY>=35.00  AND minY<=35.44;", name);
                r = SQLite.sqlite3.prepare_v2(db, sql, -1, out digit, IntPtr.Zero);
                if (r != OK)
                {
                    NSLog ("ERROR reading table");
                }
                else
                {
                    int num = 0;
                    while (SQLite.sqlite3.step(digit) == SQLITE_ROW)
                    {
                        num = SQLite.sqlite3.column_int(digit, 0);
                    }
                    SQLite.sqlite3.finalize(digit);
                    Log.imsg("FOUND {0} rows", num);
                }
            }

            // Close database
            r = SQLite.sqlite3.close(db);
            if (r != OK)
            {
                NSLog ("DB close failed");
            }
            else
            {
                NSLog ("DB close success");
            }
        }
    }
}
