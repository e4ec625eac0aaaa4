/*
 * Drives OpenGL ES 2.0 through static state. The controller first sets view and main_context.
 * ResizeGLScene sets the viewport and builds the shader program. Each frame, FrameBegin runs the
 * heartbeat callback, refreshes the view size, binds the program, uploads the camera matrices,
 * clears and draws the crosshair lines, and render_something then draws one textured triangle.
 * LoadTexture uploads RGBA bytes, and SetupContext makes a context current that shares
 * main_context's share group, so its GL objects are visible to the main context.
 */
using System;
using OBLADOR;
using OpenTK.Graphics.ES20;
using System.IO;
using LordaRel.IOSLib;
using Foundation;
using UIKit;
using OpenGLES;
using CoreAnimation;
using LordaRel.XP;
using OpenTK;
using CoreGraphics;
using MessageUI;
using System.Diagnostics;
using System.Text;
using MainSpace;

namespace OBLADOR
{
	public class XGL
	{
		/// <summary>
		/// ResizeGLScene stores these sizes in points, but record_view_size overwrites them with
		/// pixel sizes each frame.
		/// </summary>
		static int view_width;
		static int view_height;
		/// <summary>
		/// The mean of width and height turns drag distances into rotation angles.
		/// </summary>
		public static float view_avgsz;
		/// <summary>
		/// Frame counter that drives the red channel of the clear color.
		/// </summary>
		static int foo;
		public static UIView view;
		static float ss;
		static ivec2 viewport_size_px;
		static float cs;
		static float[] crossVertices;
		static float scale;
		static float[] squareVertices;
		static float[] texPoints;
		static byte[] squareColors;
		static float transY;
		static Stopwatch timer = new Stopwatch();

		public XGL()
		{
		}

		// MARK: - The OpenGL ES shader setup and thinzzzz
	    static int UNIFORM_TRANSLATE = 0;
		static int UNIFORM_TEXTURE = 1;
	    static int UNIFORM_MVMATRIX = 2;
		static int UNIFORM_PMATRIX = 3;
	    static int UNIFORM_COUNT = 4;
		static readonly int[] uniforms = new int[UNIFORM_COUNT];

		/// <summary>
		/// These locations are bound before linking, so VertexAttribPointer can use the same fixed
		/// indices.
		/// </summary>
		static int ATTRIB_VERTEX = 0;
	    static int ATTRIB_COLOR = 1;
		static int ATTRIB_TEXCOORD = 2;
		static int ATTRIB_COUNT = 3;

		public static void Init()
		{
			SetupThings();
		}

		public static void ResizeGLScene(int width, int height)
		{
			// GL.Viewport takes pixels, so a 320x480 size at scale 2 gives a 640x960 viewport.
			ss = (float)UIScreen.MainScreen.Scale;
			view_width = width;
			view_height = height;
			view_avgsz = (width + height) / 2f;
			GL.Viewport(0, 0, (int)(width * ss), (int)(height * ss));
			// program stays 0 until this succeeds, so frames drawn before the first resize use no
			// program.
			LoadShaders();
		}

		static float max_dim = 0;
		
		public static void FrameBegin()
		{
			if (ani_heartbeat != null) {
				ani_heartbeat();
			}

			record_view_size();
			GL.UseProgram(program);
			GL.Enable(EnableCap.CullFace);
			transY = 0;
			GL.Uniform1(uniforms[UNIFORM_TRANSLATE], transY);

			Matrix4 modelViewMatrix = Matrix4.Identity * camera_rotation_matrix();
			Matrix4 projectionMatrix = Matrix4.Identity * projection_matrix();

			GL.UniformMatrix4(uniforms[UNIFORM_MVMATRIX], false, ref modelViewMatrix);
			GL.UniformMatrix4(uniforms[UNIFORM_PMATRIX], false, ref projectionMatrix);

			// The clear runs before ClearColor, so each frame's color applies at the next frame's
			// clear. At foo=200, 400 % 255 = 145, which gives a red of about 0.569.
			foo++;
			GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
			float bb = foo*2 %255 / 255.0f;
			GL.ClearColor(bb, 0.686274529f, 0.909803927f, 1.0f);
			draw_crosshair();
		}

		public static void draw_crosshair()
		{
			// Builds the vertex arrays lazily if Init was never called.
			if (crossVertices == null) {
				SetupThings();
			}
			GL.VertexAttribPointer(ATTRIB_VERTEX, 3, VertexAttribPointerType.Float, false, 0, crossVertices);
			GL.EnableVertexAttribArray(ATTRIB_VERTEX);

			GL.VertexAttribPointer(ATTRIB_COLOR, 4, VertexAttribPointerType.UnsignedByte, true, 0, squareColors);
			GL.EnableVertexAttribArray(ATTRIB_COLOR);

			// The 12 vertices make six line segments: the three axes and three edges of a
			// rectangle behind the x axis. squareColors has exactly 12 opaque yellow entries to
			// match.
			GL.DrawArrays(BeginMode.Lines, 0, 6*2);
		}

		static Matrix4 camera_rotation_matrix()
		{
			int dx = SceneView.dx;
			int dy = SceneView.dy;
			// Angles are in radians. With dx=100, view_avgsz=1000 and ss=2, yaw is 0.2.
			float pitch = -dy / view_avgsz * ss;
			float yaw = dx / view_avgsz * ss;
			Matrix4 t0 = Matrix4.Identity;
			Matrix4 rotCamera = Matrix4.CreateRotationY(yaw) * Matrix4.CreateRotationX(pitch);
			// The camera sits at z = -1 - 4/scale, so scale 2 places it at -3 and scale 1 at -5.
			Matrix4 t2 = Matrix4.CreateTranslation(0, 0, -1.0f - 4 * (float)(1.0 / SceneView.scale));
			// OpenTK multiplies row vectors, so the rotation about the origin is applied before
			// the push along -z.
			Matrix4 modelViewMatrix = t0 * rotCamera * t2;
			return modelViewMatrix;
		}

		static Matrix4 projection_matrix()
		{
			float fieldOfView = MathHelper.DegreesToRadians(65);
			// The width and height are in pixels after record_view_size, which leaves the ratio
			// unchanged.
			float aspect = (float)view_width / (float)view_height;
			int dev = 1;
			Matrix4 projectionMatrix = Matrix4.CreatePerspectiveFieldOfView(fieldOfView, aspect, 0.001f * dev, 100.0f * dev);
			return projectionMatrix;
		}

		static void record_view_size()
		{
			CALayer a = view.Layer.PresentationLayer;
			// The presentation layer can be null before its first commit, and in that case the
			// previous sizes are kept.
			if (a == null) {
				return;
			}
			// The bounds are scaled by a fixed 2, so 375x667 points become 750x1334.
			int retina = 2;
			viewport_size_px = new ivec2(a.Bounds.Width * retina, a.Bounds.Height * retina);
			view_height = viewport_size_px.height;
			view_width = viewport_size_px.width;
			view_avgsz = (view_width + view_height) / 2f;
		}

		// MARK: - render_something
		// renders the image created in native_render_thread
		public static void render_something(int textureId, int dx, int dy)
		{
			GL.VertexAttribPointer(ATTRIB_VERTEX, 3, VertexAttribPointerType.Float, false, 0, squareVertices);
			GL.EnableVertexAttribArray(ATTRIB_VERTEX);

			// mode selects the vertex input: 2 feeds per-vertex colors and 3 feeds texture
			// coordinates from texPoints.
			int mode = 3;
			if (mode == 2) {
				GL.VertexAttribPointer(ATTRIB_COLOR, 4, VertexAttribPointerType.UnsignedByte, true, 0, squareColors);
				GL.EnableVertexAttribArray(ATTRIB_COLOR);
			}

			if (mode == 3) {
				GL.BindTexture(TextureTarget.Texture2D, textureId);
				GL.VertexAttribPointer(ATTRIB_TEXCOORD, 2, VertexAttribPointerType.Float, true, 0, texPoints);
				GL.EnableVertexAttribArray(ATTRIB_TEXCOORD);
			}
			// The timer measures only the camera matrix build, logged in ticks.
			timer.Restart();
			Matrix4 modelViewMatrix = Matrix4.Identity * camera_rotation_matrix();
			Perf.stat_log("matrixTotalTime", timer.ElapsedTicks);
			Matrix4 projectionMatrix = projection_matrix();

			GL.UniformMatrix4(uniforms[UNIFORM_MVMATRIX], false, ref modelViewMatrix);
			GL.UniformMatrix4(uniforms[UNIFORM_PMATRIX], false, ref projectionMatrix);

			// Three vertices form a single triangle at z=1 with texture coordinates (0,0), (1,0)
			// and (1,1).
			GL.DrawArrays(BeginMode.TriangleStrip, 0, 3);
			if (mode == 2) {
				GL.DisableVertexAttribArray(ATTRIB_COLOR);
			}
			if (mode == 3) {
				GL.DisableVertexAttribArray(ATTRIB_TEXCOORD);
			}
		}

		public static void FrameEnd()
		{
		}


		// MARK: - Camera view calcs and so forth

		public static void SetupThings()
		{
			cs = 0.8f;
            crossVertices = new float[] 
            { 
                -1.0f * cs, 0.0f, 0.0f,
				 1.0f * cs, 0.0f, 0.0f,

                 0.0f, -1.0f * cs, 0.0f,
                 0.0f, 1.0f * cs, 0.0f,

				 0.0f, 0.0f, -1.0f * cs,
				0.0f, 0.0f, 1.0f * cs,

				-1.0f * cs, 0.0f, 0.0f,
                -1.0f * cs, 0.0f, -0.5f * cs,

				-1.0f * cs, 0.0f, -0.5f * cs,
				1.0f * cs, 0.0f, -0.5f * cs,

				1.0f * cs, 0.0f, -0.5f * cs,
				1.0f * cs, 0.0f, 0.0f
            };
            // Scaling by 0.8 makes x span -0.4 to 0.4 and y span -0.264 to 0.264.
            scale = 0.8f;
            squareVertices = new float[] 
            { 
                -0.5f*scale, -0.33f*scale, 1f,
                0.5f*scale, -0.33f*scale, 1f,
                0.5f*scale, 0.33f*scale, 1f
            };
            texPoints = new float[] 
            {
                0,0,
                1,0,
                1,1
            };
            squareColors = new byte[] 
            {
                255, 255,   0, 255,
				255, 255,   0, 255,
				255, 255,   0, 255,
				255, 255,   0, 255,
				255, 255,   0, 255,
				255, 255,   0, 255,
				255, 255,   0, 255,
				255, 255,   0, 255,
				255, 255,   0, 255,
				255, 255,   0, 255,
				255, 255,   0, 255,
				255, 255,   0, 255
            };
            transY = 0.0f;
		}

		static float y_gl(float old_y)
		{
			// With a height of 1334, an old_y of -10 maps to 1324.
			float zero_y = view_height + old_y;
			return zero_y;
		}

		public static void Perspective(double fovY, double aspectRatio, double front, double back)
		{
		}

		static int program;

		static bool LoadShaders()
		{
			program = GL.CreateProgram();

			int vertShader, fragShader;
			string vertShaderPathname = XEnv.PathForResource("3D/ShaderDummy.vsh");
			if (!CompileShader(ShaderType.VertexShader, vertShaderPathname, out vertShader)) {
				Log.imsg("Failed to compile vertex shader");
				return false;
			}

			// Create and compile fragment shader.
			string fragShaderPathname = XEnv.PathForResource("3D/ShaderDummy.fsh");
			if (!CompileShader(ShaderType.FragmentShader, fragShaderPathname, out fragShader)) {
				Log.imsg("Failed to compile fragment shader");
				return false;
			}

			// Attach vertex shader to program.
			GL.AttachShader(program, vertShader);

			// Attach fragment shader to program.
			GL.AttachShader(program, fragShader);

			// Bind attribute locations.
			// This needs to be done prior to linking.
			GL.BindAttribLocation(program, ATTRIB_VERTEX, "position");
			GL.BindAttribLocation(program, ATTRIB_COLOR, "color");
			GL.BindAttribLocation(program, ATTRIB_TEXCOORD, "texcoord");

			// Link program.
			if (!LinkProgram(program)) {
				Log.imsg("Failed to link program: {0:x}", program);
				// After a failed link, the shaders and program are deleted and program is reset to
				// 0.
				if (vertShader != 0) {
					GL.DeleteShader(vertShader);
				}
				if (fragShader != 0) {
					GL.DeleteShader(fragShader);
				}
				if (program != 0) {
					GL.DeleteProgram(program);
					program = 0;
				}
				return false;
			}

			// Get uniform locations.
			uniforms[UNIFORM_TRANSLATE] = GL.GetUniformLocation(program, "translate");
			uniforms[UNIFORM_TEXTURE] = GL.GetUniformLocation(program, "texture");

			uniforms[UNIFORM_MVMATRIX] = GL.GetUniformLocation(program, "modelViewMatrix");
			uniforms[UNIFORM_PMATRIX] = GL.GetUniformLocation(program, "projectionMatrix");

			// Release vertex and fragment shaders.
			if (vertShader != 0) {
				GL.DetachShader(program, vertShader);
				GL.DeleteShader(vertShader);
			}
			if (fragShader != 0) {
				GL.DetachShader(program, fragShader);
				GL.DeleteShader(fragShader);
			}

			return true;
		}

		static void DestroyShaders()
		{
			if (program != 0) {
				GL.DeleteProgram(program);
				program = 0;
			}
		}

		static bool CompileShader(ShaderType type, string file, out int shader)
		{
			// If the resource file is missing, ReadAllText throws, and the exception leaves
			// LoadShaders.
			string src = File.ReadAllText(file);
			shader = GL.CreateShader(type);
			// Shader source takes string[]. We pass an array of 1 item] plus the fact that it takes arity as parameter we're safe.
			GL.ShaderSource(shader, 1, new[] { src }, (int[])null);
			GL.CompileShader(shader);

			string shaderLog = GL.GetShaderInfoLog(shader);
			// The info log is written whether or not compilation succeeded.
			Log.imsg("Shader compile log:\n{0}", shaderLog);

			int shaderStatus;
			GL.GetShader(shader, ShaderParameter.CompileStatus, out shaderStatus);
			if (shaderStatus == 0) {
				GL.DeleteShader(shader);
				return false;
			}

			return true;
		}

		static bool LinkProgram(int program)
		{
			GL.LinkProgram(program);

			string programLog = GL.GetProgramInfoLog(program);
			Log.imsg("Program link log:\n{0}", programLog);

			int status;
			GL.GetProgram(program, ProgramParameter.LinkStatus, out status);
			if (status == 0) {
				return false;
			}

			return true;
		}

		static bool ValidateProgram(int program)
		{
			GL.ValidateProgram(program);

			int logLength;
			GL.GetProgram(program, ProgramParameter.InfoLogLength, out logLength);
			if (logLength > 0) {
				StringBuilder programLog = new StringBuilder();
				GL.GetProgramInfoLog(program, logLength, out logLength, programLog);
				Log.imsg("Program validate log:\n{0}", programLog);
			}

			int status;
			// The return value comes from LinkStatus, queried after validation, and the validation
			// outcome appears only in the log.
			GL.GetProgram(program, ProgramParameter.LinkStatus, out status);
			if (status == 0) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// The height parameter comes before the width, but TexImage2D receives width then height.
		/// data must hold width*height*4 RGBA bytes.
		/// </summary>
		public static void LoadTexture(byte[] data, int TEXTURE_HEIGHT, int TEXTURE_WIDTH, out int texId, out int pboId)
		{
			texId = pboId = 0;
			GL.GenTextures(1, out texId);
			GL.BindTexture(TextureTarget.Texture2D, texId);
			// Nearest filtering without mipmaps plus edge clamping keep a single-level texture
			// complete in ES 2.0, including non-power-of-two sizes.
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)(All.Nearest));
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);

			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)(All.ClampToEdge));
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)All.ClampToEdge);

			GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, TEXTURE_WIDTH, TEXTURE_HEIGHT, 0, PixelFormat.Rgba, PixelType.UnsignedByte, data);
			// Unbinding keeps later texture calls from changing this texture.
			GL.BindTexture(TextureTarget.Texture2D, 0);
		}

		public static void SetupContext()
		{
			// main_context must already be set by the controller, and the new context becomes
			// current on the calling thread.
			EAGLContext sharegrp = new EAGLContext(main_context.API, main_context.ShareGroup);
			EAGLContext.SetCurrentContext(sharegrp);
		}

		public static EAGLContext main_context;

		public static void HookupHeartbeat(Action cb)
		{
			// The callback runs at the start of every FrameBegin, and a new one replaces the
			// previous one.
			ani_heartbeat = cb;
		}

		static Action ani_heartbeat;
	}
}
