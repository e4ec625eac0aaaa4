/*
 * Draws each frame's meshes through OpenGL ES 2.0 and keeps the camera and per-mesh matrices in
 * static fields that other classes read. Initialize must run once the GL context exists: it links
 * two shader programs, stores their uniform and attribute locations in static handle structs, and
 * turns on depth test, face culling and alpha blending. Each frame, PreRender builds the global
 * camera matrices from the touch orientation and tilt. Render then clears the buffers, sets
 * per-frame state, and for each mesh calls SetupViewportMatricies to load its matrices into
 * program1 before the mesh draws itself.
 */
using System;
using System.Collections.Generic;
using OpenTK.Graphics.ES20;
using OpenTK;
using CoreGraphics;
using UIKit;
using System.Diagnostics;
using LordaRel.XP;
using OBLADOR;
using FenneRo;

namespace LordaRel.IOSLib
{
	internal class ParamInfo {
		int i;
		ParamType type;
		bool enabled;
	}

	//this is a basic wrapper around opengl.
	//it adds very little over direct opengl calls.
	public class GLRenderer: RenderingEngine
	{	
		/// <summary>
		/// Copies of the GL enum values, kept in static fields for the GL calls.
		/// </summary>
		static OpenTK.Graphics.ES20.EnableCap GLEC_DepthTest = EnableCap.DepthTest;
		static OpenTK.Graphics.ES20.EnableCap GLEC_CullFace = EnableCap.CullFace;
		static OpenTK.Graphics.ES20.EnableCap GLEC_Texture2D = EnableCap.Texture2D;
		static OpenTK.Graphics.ES20.EnableCap GLEC_Blend = EnableCap.Blend;
		static OpenTK.Graphics.ES20.TextureTarget GLTT_Texture2D = TextureTarget.Texture2D;
		static OpenTK.Graphics.ES20.TextureUnit GLTU_Texture0 = TextureUnit.Texture0;
		static OpenTK.Graphics.ES20.TextureUnit GLTU_Texture1 = TextureUnit.Texture1;
		static OpenTK.Graphics.ES20.BlendingFactorDest GLBFD_Zero = BlendingFactorDest.Zero;
		static OpenTK.Graphics.ES20.BlendingFactorSrc GLBFS_One = BlendingFactorSrc.One;
		static OpenTK.Graphics.ES20.GetPName GLGPN_MaxTextureSize = GetPName.MaxTextureSize;
		static OpenTK.Graphics.ES20.DepthFunction GLDF_Lequal = DepthFunction.Lequal;

		/// <summary>
		/// Per-frame counters: Render zeroes them before drawing and copies them to SceneController
		/// afterwards.
		/// </summary>
		public static int draw_calls;
		public static int draw_tile_calls;
		public static int draw_tri;
		public static int draw_lin;
		/// <summary>
		/// Render sets need_matrices every frame. The first world-space mesh clears it, copies its
		/// matrices into worldModelViewMatrix/worldProjectionMatrix and sets matrices_valid, which
		/// PreRender waits for before recording the orientation.
		/// </summary>
		public static bool matrices_valid = false;
		public static bool need_matrices = false;

		/// <summary>
		/// Red channel of the background clear colour used by Render.
		/// </summary>
		public static float xxx = 0.3f;

		public GLRenderer()
		{
		}
		public static OpenTK.Vector2 buffer_size {
			get {
				Vector2 size = SceneController.ScreenSize();
				return size;
			}
		}
		/// <summary>
		/// Working matrices written by SetupViewportMatricies for the current mesh and then
		/// uploaded as uniforms. modelViewMatrix and invMatrix keep their value from one mesh to
		/// the next when a path does not overwrite them.
		/// </summary>
		public static OpenTK.Matrix4d worldModelViewMatrix;
		public static OpenTK.Matrix4d worldProjectionMatrix;
		public static OpenTK.Matrix4d modelViewMatrix;
		public static OpenTK.Matrix4d projectionMatrix;
		public static OpenTK.Matrix4d omvMatrix;
		public static OpenTK.Matrix4d transformMatrixNorot;
		public static OpenTK.Matrix4d invMatrix;
		public static OpenTK.Matrix4 tmp;
		/// <summary>
		/// Camera matrices rebuilt by PreRender, read by SetupViewportMatricies for spherical world
		/// meshes.
		/// </summary>
		public static Matrix4d globalCameraMatrix;
		public static Matrix4d globalCameraAngleMatrix;
		public static Matrix4d globalCameraTranslationMatrix;

		GLShader program1;
		public static P1_AttributeHandles p1_att;
		public static P1_UniformHandles p1_uni;
		Dictionary<string,ParamInfo> P1;

		GLShader program2;
		public static P2_AttributeHandles p2_att;
		public static P2_UniformHandles p2_uni;



		//internally used variables
		public static int maxSize;
		public static bool bug_hunt = false;
		static bool init;
		static double lon_last;
		static bool once = false;
		/// <summary>
		/// Type of the last mesh whose viewport was set up. It lets consecutive tiled meshes of one
		/// type reuse the uniforms already loaded.
		/// </summary>
		static Type last_type;

		public void Initialize()
		{	
			// must be done after OpenGL context is valid
			Log.imsg("STATUS INIT START "+GL.GetError().ToString());

			// Largest texture dimension the device supports, kept in maxSize.
			GL.GetInteger(GLGPN_MaxTextureSize, out maxSize);
			Log.imsg("*** Max texture size={0}", maxSize);

			//create and compile program
			program1 = new GLShader ("Shader3D", "Shader3D");
			program1.AddAttribute("position");
			program1.AddAttribute("offset");
			program1.AddAttribute ("textureCoordinates");
			program1.AddAttribute("animateType");
			program1.AddAttribute("animateStart");

			// If the link fails, the three logs are written and program1 becomes null. If it
			// succeeds, Use makes it the current program, so the uniform calls in Render go to it.
			if (!program1.Link ()) {
				Log.imsg("Link failed.");

				Log.imsg(String.Format ("Program Log: {0}", program1.ProgramLog ()));
				Log.imsg(String.Format ("Fragment Log: {0}", program1.FragmentShaderLog ()));
				Log.imsg(String.Format ("Vertex Log: {0}", program1.VertexShaderLog ()));
				program1 = null;
			} else {
				program1.Use ();
			}

			// The simple shader registers no attributes, and only its two matrix uniforms are
			// looked up.
			program2 = new GLShader ("ShaderSimple", "ShaderSimple");
			if (!program2.Link ()) {
				Log.imsg("Link failed.");

				Log.imsg(String.Format ("Program Log: {0}", program2.ProgramLog ()));
				Log.imsg(String.Format ("Fragment Log: {0}", program2.FragmentShaderLog ()));
				Log.imsg(String.Format ("Vertex Log: {0}", program2.VertexShaderLog ()));
				program2 = null;
			}

			//probe opengl for all of the attribute and uniform handles that were defined by the shader.
			p1_uni.modelViewMatrix		= program1.GetUniformIndex ("modelViewMatrix");
			p1_uni.projectionMatrix		= program1.GetUniformIndex ("projectionMatrix");
			p1_uni.texture				= program1.GetUniformIndex ("texture");
			p1_uni.texture2				= program1.GetUniformIndex ("textureTwo");
			p1_uni.grayFade				= program1.GetUniformIndex ("grayFade");
			p1_uni.texFade				= program1.GetUniformIndex ("texFade");
			p1_uni.texAlpha				= program1.GetUniformIndex ("texAlpha");
			p1_uni.invMatrix			= program1.GetUniformIndex ("invMatrix");
			p1_uni.clipDepth			= program1.GetUniformIndex ("clipDepth");
			p1_uni.unrotate				= program1.GetUniformIndex ("unrotate");
			p1_uni.useTexture			= program1.GetUniformIndex ("useTexture");
			p1_uni.lineColor			= program1.GetUniformIndex ("lineColor");
			p1_uni.timestamp			= program1.GetUniformIndex ("timestamp");
			p1_uni.useClip				= program1.GetUniformIndex ("useClip");
			p1_uni.layerSize			= program1.GetUniformIndex ("layerSize");
			p1_uni.cornerRadius			= program1.GetUniformIndex ("cornerRadius");
			p1_uni.borderThickness		= program1.GetUniformIndex ("borderThickness");
			p1_att.att_position       =  program1.GetAttributeIndex ("position");
			p1_att.att_offset       =  program1.GetAttributeIndex ("offset");
			p1_att.att_textureCoord   =  program1.GetAttributeIndex ("textureCoordinates");
			p1_att.att_animateType    =  program1.GetAttributeIndex ("animateType");
			p1_att.att_animateStart    =  program1.GetAttributeIndex ("animateStart");

			p2_uni.modelViewMatrix		= program2.GetUniformIndex ("modelViewMatrix");
			p2_uni.projectionMatrix		= program2.GetUniformIndex ("projectionMatrix");

			//use opengl to configure some basic but useful settings
			GL.Enable (GLEC_DepthTest);			//avoid frontface occlusion by backface
			GL.Enable (GLEC_CullFace);			//documentation suggests needed for depth test to work?
			GL.Enable (GLEC_Blend); 
			// Standard alpha blending: result = src·alpha + dst·(1−alpha). For example, alpha 0.25
			// keeps 75% of the colour already in the buffer.
			GL.BlendFunc (BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
			// Reference time for the timestamp uniform that Render sets.
			start_time = clib.mtime ();
			Log.imsg("STATUS INIT DONE "+GL.GetError().ToString());
		}

		public static double start_time;

		public static int render_count;
		//begin the actual drawing here.
		public void Render(List<GLMesh> drawables)
		{

			draw_calls = draw_tile_calls = draw_tri = draw_lin = 0;
			if (SceneController.render_log)
				Log.imsg("STATUS RENDER START "+GL.GetError().ToString());

			GL.ClearColor (xxx, 0.3f, 0.3f, 1);	// background
			GL.Clear (ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

			// One FrameInfo, built around program1, is passed to every mesh's draw this frame.
			FrameInfo frame_info = new FrameInfo(program1);

			frame_info.oglVersion = 2;

			// Depth writes and the depth test are re-enabled each frame. LEQUAL lets a fragment at
			// exactly the stored depth pass, so a layer drawn at the same depth as an earlier one
			// stays visible.
			GL.DepthMask (true);
			GL.Enable (OpenTK.Graphics.ES20.EnableCap.DepthTest);
			GL.DepthFunc (GLDF_Lequal);

			GL.LineWidth (1);

			// Asks the first world-space mesh this frame to capture its matrices.
			need_matrices = true;

			// Time since Initialize, in clib.mtime units. It goes to whichever program is current,
			// which is the one Initialize or the last SetupViewportMatricies selected.
			double ctime = clib.mtime () - start_time;
			double plusminus1 = Math.Floor(ctime);
			GL.Uniform1 (p1_uni.timestamp, (float) ctime);		// marching ants
			GLMesh.fast_try = true;
			render_count++;

			perfTimer.Reset (); perfTimer.Start ();
			// Matrices must be set before each draw, because each mesh's draw uses the uniforms
			// loaded just before it.
			foreach (var drawable in drawables) {
				SetupViewportMatricies(drawable); 
				drawable.draw(frame_info);
			}
			SceneController.dpf = draw_calls;
			SceneController.dtpf = draw_tile_calls;
			SceneController.tpf = draw_tri;
			SceneController.lpf = draw_lin;
			if (SceneController.render_log)
				Log.imsg("STATUS RENDER DONE "+GL.GetError().ToString());
 		}
		private static Stopwatch perfTimer = new Stopwatch();

		public void PreRender()
		{
			// First pass: the orientation matrix times a rotation about X by the tilt, followed by
			// a small translation along X by d.
			Quaterniond gcq = SceneController.instance.touch_move.orientation();
			var cmt1 = gcq.ToMatrix4d();
			var cmt2 = OpenTK.Matrix4d.CreateRotationX( TouchMove.instance.m_tilt );
			globalCameraAngleMatrix = cmt1*cmt2;	// Dangerous. Code must control scene.

			var eye_height = TouchMove.instance.eye_height;
			globalCameraTranslationMatrix = OpenTK.Matrix4d.CreateTranslation(d, 0, (float)(-(SceneController.WORLD_SPAN+eye_height)));
			globalCameraMatrix = globalCameraAngleMatrix*globalCameraTranslationMatrix;

			// The sign of the axis angle follows the Y component of the axis. The angle, converted
			// and shifted by −90, becomes the longitude of the point the camera sits above.
			Vector3d axis; double degrees;
			gcq.ToAxisAngleHD(out axis, out degrees);
			if (axis.Y < 0) degrees = -degrees;
			double tilt;

			double longi = degrees.ToDegrees() - 90;
			tilt = TouchMove.instance.m_tilt.ToDegrees();

			// Position on the sphere for (tilt, longitude), used to place the camera.
			var new_up = Meshing.ll_to_xyz (new LLPointD(tilt, longi));

			Quaterniond q1 = Quaterniond.FromAxisAngle(new OpenTK.Vector3d(1, 0.0f, 0.0f), TouchMove.instance.m_tilt);

			// Replaces the first-pass matrices: the tilt quaternion composed with the orientation.
			globalCameraAngleMatrix = (q1*gcq).ToMatrix4d();
			// Scales the point out by (WORLD_SPAN+eye_height)/WORLD_SPAN. For example, WORLD_SPAN
			// 1000 and eye_height 50 give a factor of 1.05. X and Y are then negated and Z is
			// kept.
			var new_translation = new_up*(SceneController.WORLD_SPAN + eye_height)/SceneController.WORLD_SPAN;
			globalCameraTranslationMatrix = OpenTK.Matrix4d.CreateTranslation(-new_translation.X, -new_translation.Y, new_translation.Z);
			// Under OpenTK's row-vector convention, the translation applies before the rotation.
			globalCameraMatrix = globalCameraTranslationMatrix*globalCameraAngleMatrix;

			if (!GLRenderer.matrices_valid)
				return;
			TouchMove.instance.record_orientation ();
			SceneController.check_reset ();
			// d rises by about 1e-6 each call and resets to 0 once it passes ds, roughly every
			// thousand frames.
			d += ds / dn;
			if (d > ds)
				d = 0;
		}
		static double d = 0, dn = 1000, ds = (double) 0.001f;
 
		private void SetupViewportMatricies(GLMesh drawable)
		{
			// for easier shading effects, modify depth to be +/- fixed number, rather than in world coordinates!
			CGRect tmp = CGRect.Empty;
			// A mesh without a viewport sets nothing and draws with the uniforms already loaded.
			// It also leaves last_type unchanged.
			Viewport viewport = drawable.viewport;

			double projection_depth_scale = 0.62132034355965;
			if (viewport == null)
				return;

			/// if we've a geotilechart

			Type last_last_type = last_type;
			last_type = drawable.GetType ();
			// Compares exact runtime types. A run of TiledChartMesh or TiledEarthMesh meshes only
			// sets up the first one in the run.
			if (last_last_type == last_type && (last_type == typeof(TiledChartMesh) || last_type == typeof(TiledEarthMesh)) ) {
				return;
			}
			if (viewport.full_recalculate) {

				ivec2 glport_size_px = viewport.glport_xsize;
				ivec2 glport_size_ll = viewport.LowerLeft;
				double span_ratio = 1;	
				double eye_height = TouchMove.instance.eye_height;
				Vector2 buffer_size = SceneController.ScreenSize ();

				// program1 must be current for the uniform uploads below.
				program1.Use ();

				// The GL viewport comes from the mesh's own lower-left corner and pixel size.
				GL.Viewport (glport_size_ll.x, glport_size_ll.y, glport_size_px.width, glport_size_px.height);
				if (drawable.view_aligned) {
					ivec2 view_size_px = SceneController.viewport_size_px;

					drawable.apply_autorotation(view_size_px);

					// A tied parent supplies the anchor, position, bounds and transform in place
					// of the mesh's own.
					var tracked_parent = drawable;
					if (drawable.tied_parent != null)
						tracked_parent = drawable.tied_parent;
					var AP = tracked_parent.my_AnchorPoint;
					var position = tracked_parent.my_Position;
					var bounds = tracked_parent.my_Bounds;

					// Moves the origin to the view centre with y pointing up. For example,
					// position (100,50), anchor (0.5,0.5), bounds 40×20 and view 320×480 give x =
					// 100−20−160 = −80 and y = −(50−10−240) = 200.
					var mt = Matrix4d.CreateTranslation ((double)((nfloat)position.X - (nfloat)AP.X * bounds.Width - (nfloat)(view_size_px.width/2)),(double)(-((nfloat)position.Y - (nfloat)AP.Y * bounds.Height - (nfloat)(view_size_px.height/2))), 0);


					if (tracked_parent.view_Transform == Matrix4.Identity)
						modelViewMatrix = mt;
					else {
						// Conjugating by the anchor translation makes the view transform pivot
						// about the anchor point, not the origin.
						var mc = Matrix4d.CreateTranslation ((double)((nfloat)AP.X * bounds.Width),(double)((nfloat)(-AP.Y) * bounds.Height), 0);
						Matrix4d mcv = mc;
						mcv.Invert ();
						var rt = mcv * tracked_parent.view_Transform.ToMatrix4d() * mc;
						modelViewMatrix = rt * mt;
					}

					// Pixel-sized orthographic projection with depth −1..1. invMatrix is not
					// updated on this path.
					projectionMatrix = Matrix4d.CreateOrthographic( (double)SceneController.glport_size_px.width, (double)SceneController.glport_size_px.height, -1, 1);

				} else {
					// Default world rendering matrices:

					if (SceneController.spherical) {
						if (SceneController.free_rotation) {
							modelViewMatrix = globalCameraMatrix;
							invMatrix = globalCameraAngleMatrix;
						} else if (drawable.view_Transform != Matrix4.Identity) {
							modelViewMatrix = globalCameraMatrix;
							var vt = drawable.view_Transform.ToMatrix4d ();
							vt.Invert ();
							invMatrix = globalCameraAngleMatrix*vt;
						} else {
							modelViewMatrix = globalCameraMatrix;
							invMatrix = globalCameraAngleMatrix;
						}
						invMatrix.Invert ();
						// After inversion, the matrix is scaled by 1/display_scale on iPad and
						// 2.5/display_scale otherwise. For example, display_scale 2 gives 0.5 or
						// 1.25.
						if (XEnv.idiomIsPad) {
							invMatrix *= Matrix4d.Scale (1.0 / TouchMove.instance.display_scale);
						} else {
							invMatrix *= Matrix4d.Scale (2.5 / TouchMove.instance.display_scale);
						}
					} else {
						// Flat mode: the 2D touch translation, then a step back by eye_height
						// along Z.
						modelViewMatrix = TouchMove.instance.Translation2D ().ToMatrix4d () * Matrix4d.CreateTranslation (0,0,-eye_height);
						invMatrix = drawable.view_Transform.ToMatrix4d();
						invMatrix.Invert ();
						if (XEnv.idiomIsPad) {
							invMatrix *= Matrix4d.Scale (1.0 / TouchMove.instance.display_scale);
						} else {
							invMatrix *= Matrix4d.Scale (2.5 / TouchMove.instance.display_scale);
						}
					}

					// The field of view narrows as height_scale grows. height_scale 2 gives π/8.
					// The aspect ratio is fixed at 1, and the near and far planes are 0.001 and
					// 100 times WORLD_SPAN.
					double vfov = (MathExtensions.PI/4) * (1/TouchMove.instance.height_scale);
					projectionMatrix = Matrix4d.CreatePerspectiveFieldOfView (vfov, 1 / span_ratio, 0.001f * SceneController.WORLD_SPAN, 100.0f * SceneController.WORLD_SPAN);
					if (GLRenderer.need_matrices) {
						GLRenderer.need_matrices = false;
						GLRenderer.worldModelViewMatrix = modelViewMatrix;
						GLRenderer.worldProjectionMatrix = projectionMatrix;
						GLRenderer.matrices_valid = true;
					}
				}

				// The mesh's own placement is applied before the view matrix.
				omvMatrix = drawable.object_position.ToMatrix4d () * modelViewMatrix;
				GLRenderer.tmp = omvMatrix.ToMatrix4 ();
				GL.UniformMatrix4(p1_uni.modelViewMatrix, false, ref GLRenderer.tmp);
				GLRenderer.tmp = projectionMatrix.ToMatrix4 ();
				GL.UniformMatrix4(p1_uni.projectionMatrix, false, ref GLRenderer.tmp);
				GLRenderer.tmp = invMatrix.ToMatrix4 ();
				GL.UniformMatrix4(p1_uni.invMatrix, false, ref GLRenderer.tmp);
				// Clip depth is eye_height + WORLD_SPAN − 0.25.
				GL.Uniform1 (p1_uni.clipDepth, (float)( (eye_height + SceneController.WORLD_SPAN - 0.25)));

			} else if (viewport.transform_only) {

				// Only the model-view uniform changes here, built on the modelViewMatrix left by
				// an earlier mesh.
				omvMatrix = drawable.object_position.ToMatrix4d () * modelViewMatrix;
				GLRenderer.tmp = omvMatrix.ToMatrix4 ();
				GL.UniformMatrix4(p1_uni.modelViewMatrix, false, ref GLRenderer.tmp);
			}
		}

		public static void Flush()
		{
			GL.Flush ();
		}
	}
}
