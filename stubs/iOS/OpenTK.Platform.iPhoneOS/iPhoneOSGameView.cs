// Stand-in for OpenTK's iPhoneOSGameView (Xamarin.iOS): a view whose CAEAGLLayer OpenGL ES draws into, with its context, framebuffer and a frame loop on the display link.
using System;
using System.Diagnostics;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using OpenGLES;
using OpenTK.Graphics.ES20;
using UIKit;

namespace OpenTK.Platform.iPhoneOS
{
	public partial class iPhoneOSGameView : UIView
	{
		int framebuffer, renderbuffer;
		bool loaded;
		CADisplayLink link;
		readonly Stopwatch clock = new Stopwatch ();
		double last_update, last_render;

		public iPhoneOSGameView (CGRect frame) : base (frame) { }
		public iPhoneOSGameView (IntPtr handle) : base (handle) { }

		public static Class GetLayerClass () { return new Class (typeof (CAEAGLLayer)); }
		public override CALayer host_make_layer () { return new CAEAGLLayer { ContentsScale = ContentScaleFactor }; }

		public EAGLRenderingAPI ContextRenderingApi { get; set; } = EAGLRenderingAPI.OpenGLES2;
		public bool LayerRetainsBacking { get; set; } = true;
		public NSString LayerColorFormat { get; set; } = EAGLColorFormat.RGBA8;
		public EAGLContext EAGLContext { get; set; }

		// in points, as the view's bounds
		public System.Drawing.Size Size { get { var b = Bounds; return new System.Drawing.Size ((int)b.Width, (int)b.Height); } }

		public override nfloat ContentScaleFactor {
			get { return base.ContentScaleFactor; }
			set {
				base.ContentScaleFactor = value;
				Layer.ContentsScale = value;
			}
		}

		protected virtual void ConfigureLayer (CAEAGLLayer eaglLayer) { }

		// the context (made on first use), and a framebuffer whose colour renderbuffer has the layer's storage; left bound and current
		protected virtual void CreateFrameBuffer ()
		{
			if (EAGLContext == null)
				EAGLContext = new EAGLContext (ContextRenderingApi);
			var layer = (CAEAGLLayer)Layer;
			layer.Bounds = new CGRect (CGPoint.Empty, Bounds.Size);
			layer.ContentsScale = ContentScaleFactor;
			ConfigureLayer (layer);
			MakeCurrent ();
			GL.GenFramebuffers (1, out framebuffer);
			GL.BindFramebuffer (FramebufferTarget.Framebuffer, framebuffer);
			GL.GenRenderbuffers (1, out renderbuffer);
			GL.BindRenderbuffer (RenderbufferTarget.Renderbuffer, renderbuffer);
			EAGLContext.RenderBufferStorage ((nuint)(uint)RenderbufferTarget.Renderbuffer, layer);
			GL.FramebufferRenderbuffer (FramebufferTarget.Framebuffer, FramebufferSlot.ColorAttachment0, RenderbufferTarget.Renderbuffer, renderbuffer);
			int w, h;
			GL.GetRenderbufferParameter (RenderbufferTarget.Renderbuffer, RenderbufferParameterName.RenderbufferWidth, out w);
			GL.GetRenderbufferParameter (RenderbufferTarget.Renderbuffer, RenderbufferParameterName.RenderbufferHeight, out h);
			GL.Viewport (0, 0, w, h);
		}

		protected virtual void DestroyFrameBuffer ()
		{
			if (framebuffer == 0)
				return;
			MakeCurrent ();
			GL.DeleteFramebuffers (1, ref framebuffer);
			GL.DeleteRenderbuffers (1, ref renderbuffer);
			framebuffer = renderbuffer = 0;
		}

		public virtual void MakeCurrent ()
		{
			EAGLContext.SetCurrentContext (EAGLContext);
		}

		// presents the colour renderbuffer
		public virtual void SwapBuffers ()
		{
			MakeCurrent ();
			GL.BindFramebuffer (FramebufferTarget.Framebuffer, framebuffer);
			GL.BindRenderbuffer (RenderbufferTarget.Renderbuffer, renderbuffer);
			EAGLContext.PresentRenderBuffer ((nuint)(uint)RenderbufferTarget.Renderbuffer);
		}

		// frames at the given rate (0: every refresh) from the display link; the first run makes the context and framebuffer and loads
		public void Run (double updatesPerSecond)
		{
			if (!loaded) {
				CreateFrameBuffer ();
				loaded = true;
				OnLoad (EventArgs.Empty);
				OnVisibleChanged (EventArgs.Empty);
			}
			int interval = updatesPerSecond <= 0 ? 1 : (int)Math.Max (1, Math.Round (60 / updatesPerSecond));
			if (link == null) {
				link = CADisplayLink.Create (host_frame);
				link.FrameInterval = interval;
				link.AddToRunLoop (NSRunLoop.Current, NSRunLoop.NSDefaultRunLoopMode);
				clock.Restart ();
				last_update = last_render = 0;
			} else
				link.FrameInterval = interval;
		}

		void host_frame ()
		{
			double t = clock.Elapsed.TotalSeconds;
			MakeCurrent ();
			OnUpdateFrame (new FrameEventArgs (t - last_update));
			last_update = t;
			t = clock.Elapsed.TotalSeconds;
			OnRenderFrame (new FrameEventArgs (t - last_render));
			last_render = t;
		}

		protected virtual void OnLoad (EventArgs e) { }
		protected virtual void OnUnload (EventArgs e) { }
		protected virtual void OnVisibleChanged (EventArgs e) { }
		protected virtual void OnUpdateFrame (FrameEventArgs e) { }
		protected virtual void OnRenderFrame (FrameEventArgs e) { }

		protected override void Dispose (bool disposing)
		{
			if (disposing && loaded) {
				link?.Invalidate ();
				link = null;
				OnUnload (EventArgs.Empty);
				DestroyFrameBuffer ();
				loaded = false;
			}
			base.Dispose (disposing);
		}
	}
}
