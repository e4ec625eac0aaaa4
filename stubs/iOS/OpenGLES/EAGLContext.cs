// Stand-in for OpenGLES' EAGLContext (iOS): a real OpenGL ES context made with EGL on Mesa (surfaceless), with share groups, renderbuffer storage for a layer and presentation.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Foundation;
using CoreAnimation;
using OpenTK.Graphics.ES20;
using SkiaSharp;

namespace OpenGLES
{
	public enum EAGLRenderingAPI : ulong { OpenGLES1 = 1, OpenGLES2 = 2, OpenGLES3 = 3 }

	public partial class EAGLContext : NSObject
	{
		const string egl = "libEGL.so.1";
		[DllImport (egl)] static extern IntPtr eglGetPlatformDisplay (int platform, IntPtr native, int[] attribs);
		[DllImport (egl)] static extern bool eglInitialize (IntPtr display, out int major, out int minor);
		[DllImport (egl)] static extern bool eglBindAPI (int api);
		[DllImport (egl)] static extern IntPtr eglCreateContext (IntPtr display, IntPtr config, IntPtr share, int[] attribs);
		[DllImport (egl)] static extern bool eglMakeCurrent (IntPtr display, IntPtr draw, IntPtr read, IntPtr context);
		[DllImport (egl)] static extern bool eglDestroyContext (IntPtr display, IntPtr context);
		[DllImport (egl)] static extern IntPtr eglGetProcAddress (string name);
		[DllImport (egl)] static extern IntPtr eglGetCurrentContext ();
		[DllImport (egl)] static extern int eglGetError ();

		const int EGL_PLATFORM_SURFACELESS_MESA = 0x31DD, EGL_NONE = 0x3038, EGL_OPENGL_ES_API = 0x30A0, EGL_CONTEXT_CLIENT_VERSION = 0x3098;
		const RenderbufferInternalFormat host_rgba8 = (RenderbufferInternalFormat)0x8058;	// GL_RGBA8_OES

		static readonly object host_gate = new object ();
		static IntPtr host_display;
		static bool host_loaded;
		[ThreadStatic] static EAGLContext host_current;
		IntPtr host_context;

		// the last presented frame, bottom row first as GL reads it, and a spare buffer for the next
		static byte[] host_frame, host_spare;
		static readonly object host_frame_gate = new object ();
		static int host_frame_width, host_frame_height;

		public EAGLContext (EAGLRenderingAPI api) : this (api, null)
		{
		}

		// a context in the share group: textures and buffers of one are seen by all
		public EAGLContext (EAGLRenderingAPI api, EAGLSharegroup sharegroup)
		{
			API = api;
			ShareGroup = sharegroup ?? new EAGLSharegroup ();
			lock (host_gate) {
				if (host_display == IntPtr.Zero) {
					host_display = eglGetPlatformDisplay (EGL_PLATFORM_SURFACELESS_MESA, IntPtr.Zero, new[] { EGL_NONE });
					if (host_display == IntPtr.Zero || !eglInitialize (host_display, out _, out _))
						throw new InvalidOperationException ("EGL: no surfaceless display (0x" + eglGetError ().ToString ("x") + ")");
				}
				eglBindAPI (EGL_OPENGL_ES_API);
				var share = ShareGroup.host_first == null ? IntPtr.Zero : ShareGroup.host_first.host_context;
				host_context = eglCreateContext (host_display, IntPtr.Zero, share, new[] { EGL_CONTEXT_CLIENT_VERSION, (int)api, EGL_NONE });
				if (host_context == IntPtr.Zero)
					throw new InvalidOperationException ("EGL: no context (0x" + eglGetError ().ToString ("x") + ")");
				if (ShareGroup.host_first == null)
					ShareGroup.host_first = this;
			}
		}

		public EAGLRenderingAPI API { get; private set; }
		public EAGLSharegroup ShareGroup { get; private set; }

		// current on the calling thread only, as each thread has its own current context
		public static bool SetCurrentContext (EAGLContext context)
		{
			var d = host_display;
			if (context == null) {
				host_current = null;
				return d == IntPtr.Zero || eglMakeCurrent (d, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			}
			if (!eglMakeCurrent (d, IntPtr.Zero, IntPtr.Zero, context.host_context))
				return false;
			host_current = context;
			lock (host_gate) {
				if (!host_loaded) {
					// OpenTK's ES entry points are loaded once, through EGL
					new OpenTK.Graphics.GraphicsContext (new OpenTK.ContextHandle (context.host_context), eglGetProcAddress,
						() => new OpenTK.ContextHandle (eglGetCurrentContext ())).LoadAll ();
					host_loaded = true;
				}
			}
			return true;
		}

		// gives the bound renderbuffer colour storage of the layer's size in pixels
		public bool RenderBufferStorage (nuint target, CAEAGLLayer drawable)
		{
			var b = drawable.Bounds;
			nfloat s = drawable.ContentsScale;
			int w = (int)Math.Round ((double)(b.Width * s)), h = (int)Math.Round ((double)(b.Height * s));
			GL.RenderbufferStorage ((RenderbufferTarget)(uint)target, host_rgba8, w, h);
			return GL.GetError () == ErrorCode.NoError;
		}

		// the bound renderbuffer goes to the screen: its pixels are read from the bound framebuffer and kept for `shot`
		public bool PresentRenderBuffer (nuint target)
		{
			int w, h;
			GL.GetRenderbufferParameter ((RenderbufferTarget)(uint)target, RenderbufferParameterName.RenderbufferWidth, out w);
			GL.GetRenderbufferParameter ((RenderbufferTarget)(uint)target, RenderbufferParameterName.RenderbufferHeight, out h);
			if (w <= 0 || h <= 0)
				return false;
			lock (host_frame_gate) {
				var px = host_spare != null && host_spare.Length == w * h * 4 ? host_spare : new byte[w * h * 4];
				GL.PixelStore (PixelStoreParameter.PackAlignment, 4);
				GL.ReadPixels (0, 0, w, h, PixelFormat.Rgba, PixelType.UnsignedByte, px);
				host_spare = host_frame;
				host_frame = px;
				host_frame_width = w;
				host_frame_height = h;
			}
			return true;
		}

		// the host's `shot FILE.png`: writes the last presented frame, right side up
		public static void host_shot (string file)
		{
			SKBitmap bmp;
			lock (host_frame_gate) {
				if (host_frame == null)
					throw new InvalidOperationException ("shot: no frame has been presented");
				int w = host_frame_width, h = host_frame_height;
				bmp = new SKBitmap (new SKImageInfo (w, h, SKColorType.Rgba8888, SKAlphaType.Unpremul));
				var dst = bmp.GetPixels ();
				for (int y = 0; y < h; y++)
					Marshal.Copy (host_frame, (h - 1 - y) * w * 4, dst + y * w * 4, w * 4);
			}
			using (bmp) {
				using (var data = bmp.Encode (SKEncodedImageFormat.Png, 100))
				using (var f = File.Create (file))
					data.SaveTo (f);
			}
		}

		protected override void Dispose (bool disposing)
		{
			if (host_context != IntPtr.Zero) {
				if (host_current == this)
					SetCurrentContext (null);
				if (ShareGroup.host_first != this)
					eglDestroyContext (host_display, host_context);
				host_context = IntPtr.Zero;
			}
			base.Dispose (disposing);
		}
	}
}
