/*
 * Holds one drawable mesh (double-precision vertices, texture coordinates, indices, per-vertex
 * offsets and animation values), uploads it into OpenGL ES 2.0 buffers, and draws it with the
 * shader program whose uniform and attribute handles come from GLRenderer. mesh_upload creates the
 * buffers on its first call and must run before drawing; for a batch, fast_prepare sets shared
 * uniforms and enables attributes, fast_render binds and draws each mesh, and fast_complete
 * disables the attributes again. Layer-style geometry properties convert between points and pixels
 * through the static screen_scale, and gl_done deletes the GL buffers and releases the texture.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using OBLADOR;
using FenneRo;
using LordaRel.XP;

using OpenTK;
using OpenTK.Graphics.ES20;

using CoreGraphics;

namespace LordaRel.IOSLib
{
	//
	// drawable by ios glview
	//
	public partial class GLMesh
	{
		/// <summary>
		/// Bit flags combined in align_mask; apply_autorotation reads them to decide how the
		/// position follows a change in viewport size.
		/// </summary>
		public const int AlignMaskTop = 1;
		public const int AlignMaskRight = 2;
		public const int AlignMaskLeft = 4;
		public const int AlignMaskBottom = 8;
	
		/// <summary>
		/// Each constructed mesh takes the next value of the static counter, so the first mesh gets
		/// 1, the second 2, and so on.
		/// </summary>
		public int drawid        = 0;
		private static int top_drawid = 0;

		public string description = "default";
		public MeshType type      = MeshType.UNKNOWN;
		public uint vertexVbo     = 0;
		public uint textureVbo    = 0;
		public uint indexVbo      = 0;
		/// <summary>
		/// Stored in double precision and converted to float per component when mesh_upload fills
		/// the vertex buffer.
		/// </summary>
		public List<Vector3d> vertices      = new List<Vector3d>();
		public List<Vector2>  texpts        = new List<Vector2>();
		public List<uint>     indices       = new List<uint>();
		public int start_offset       = 0;
		public GL_TYPE gl_type        = GL_TYPE.GL_TRIANGLES;
		public bool use_texture       = true;
		public uint animateTypeVbo    = 0;
		public uint animateStartVbo   = 0;
		public uint sharedVbo         = 0;
		public Matrix4 object_position= Matrix4.Identity;
		public Viewport viewport      = null;
		public int vertexCount        = 0;
		public int indexCount         = 0;
		public Vector4 lineColor = new Vector4(1.0f,0.5f,0.5f,0.4f);
		public int lineWidth     = 1;
		public List<Vector3> offsets = new List<Vector3>();
		public bool animating    = false;
		public bool animate_in   = false;
		public bool animate_out  = false;
		public DateTime animate_start;
		public DateTime animate_end;
		public Action animate_complete;
		public GLTexture texture = null;
		public bool show_buildup = false;
		public bool hidden = false;
		public bool hidden2 = false;
		public bool needs_remesh = false;
		public bool also_draw_mesh = false;
		public bool disable_depth = false;
		public bool is_chart = false;
		public bool touch_indicator = false;
		public SCREEN_PROJECTION screen_projection = SCREEN_PROJECTION.ALL;
		public SOURCE_PROJECTION source_projection = SOURCE_PROJECTION.MERCATOR;
		public bool unrotate = false;
		/// <summary>
		/// Offset buffer handle; it is created only by mesh_upload when the separate-buffer path
		/// runs, or by OffsetGLBind.
		/// </summary>
		protected uint offsetVbo=0;
		public float depth_offset = 0.0f;
		
		
		public bool view_aligned = false;
		public bool debug = false;
		public Action<GLMesh,FrameInfo> custom_render=null;
		public int tag                        = 0;
		public int animation_type             = 0;
		public bool overlay                   = false;
		public float span                     = 0;
		public uint vertColumns               = 0;
		public uint vertRows                  = 0;
		public bool grid_only                 = false;
		public float Alpha = 1f;
		/// <summary>
		/// Starts true so the first mesh_upload(bool) call uploads; that method clears it after
		/// uploading.
		/// </summary>
		public bool mesh_dirty = true;
		public MESH_TYPE mesh_type = MESH_TYPE.UNKNOWN;
		public bool use_indices = true;
		public int point_increase = 1;
		public bool mem_bf = false;
		public int align_mask = 0;
		public ivec2 parent_old;
		public MView Delegate = null;
		
		public GLMesh()
		{
			drawid = top_drawid = top_drawid + 1;
		}
		
		private Matrix4 _view_Transform = Matrix4.Identity;
		public Matrix4 view_Transform 
		{
			get {
				return _view_Transform;
			}
			set {
				_view_Transform = value;
			}
		}
		
		/// <summary>
		/// Shared by every mesh: the number of pixels per point used by the layer_ properties to
		/// convert their values.
		/// </summary>
		static float ss;
		public static float screen_scale
		{
			get {
				return ss;
			}
			set {
				ss = value;
			}
		}
		
		/// <summary>
		/// Kept in pixels; layer_Bounds scales values on the way in and out, while my_Bounds reads
		/// and writes them unchanged.
		/// </summary>
		CGRect real_Bounds;
		/// <summary>
		/// Works in points: with screen_scale 2, setting a width of 100 stores 200 in real_Bounds
		/// and reading returns 100 again; the origin is always reset to 0,0.
		/// </summary>
		public CGRect layer_Bounds
		{
			set {
				if (tag == 0x8e) OBLADOR.Log.imsg ("gotcha 1");
				real_Bounds = new CGRect(0, 
				                         0, 
						value.Width * (nfloat)ss, 
				                         value.Height * (nfloat)ss);
			}
			get {
				return new CGRect(0, 0, real_Bounds.Width / (nfloat)ss, real_Bounds.Height / (nfloat)ss); 
			}
		}
		
		PointF real_Position;
		/// <summary>
		/// Same conversion as layer_Bounds: the point value is multiplied by screen_scale to store
		/// and divided to read back.
		/// </summary>
		public CGPoint layer_Position
		{
			set {
				real_Position = new PointF((float)(value.X * (nfloat)ss), (float)(value.Y * (nfloat)ss));				
			}
			get {
				CGPoint p = new CGPoint(real_Position.X / ss, real_Position.Y / ss); 
				return p;
			}
		}
		
		/// <summary>
		/// Fractions of the bounds size; the default 0.5, 0.5 puts the position at the centre of
		/// the frame.
		/// </summary>
		PointF real_AnchorPoint = new PointF(0.5f, 0.5f);
		public PointF layer_AnchorPoint
		{
			set {
				real_AnchorPoint = value;
			}
			get {
				return real_AnchorPoint;
			}
		}
		
		/// <summary>
		/// Raw pixel access with no scaling, unlike layer_Bounds.
		/// </summary>
		public CGRect my_Bounds
		{
			set {
				if (tag == 0x8e) OBLADOR.Log.imsg ("gotcha 2");
				real_Bounds = value;
			}
			get {
				return real_Bounds; 
			}
		}
		
		public PointF my_Position
		{
			set {
				real_Position = value;				
			}
			get {
				return real_Position; 
			}
		}
		
		public PointF my_AnchorPoint
		{
			set {
				real_AnchorPoint = value;
			}
			get {
				return real_AnchorPoint;
			}
		}
		
		/// <summary>
		/// The origin is the position minus the anchor share of the size: position (100,50), bounds
		/// 40x20 and anchor 0.5 give origin (80,40); the setter runs the same relation backwards to
		/// get the position from the frame.
		/// </summary>
		public CGRect layer_Frame
		{
			get {
				CGPoint p = layer_Position;
				CGRect b = layer_Bounds;
				SizeF d = new SizeF((float)(b.Width  * (nfloat)real_AnchorPoint.X), 
				                         (float)(b.Height * (nfloat)real_AnchorPoint.Y));
				return new CGRect(p.X - d.Width, 
				                  p.Y - d.Height, 
				                  b.Width, 
				                  b.Height);
			}
			set {
				layer_Bounds = new CGRect(0,0, value.Width, value.Height);
				layer_Position = (CGPoint)new PointF((float)(value.X + value.Width  * (nfloat)real_AnchorPoint.X), 
				                           (float)(value.Y + value.Height * (nfloat)real_AnchorPoint.Y));
			}
		}
		
		/// <summary>
		/// Same as layer_Frame, but the rectangle is in pixels: with screen_scale 2 and anchor 0.5,
		/// setting (0,0,200,100) stores bounds of 100x50 points and a position of (50,25) points.
		/// </summary>
		public CGRect layer_XFrame
		{
			get {
				CGPoint p = layer_Position;
				CGRect b = layer_Bounds;
				SizeF d = new SizeF( (float)(b.Width  * (nfloat)real_AnchorPoint.X), 
						          (float)(b.Height * (nfloat)real_AnchorPoint.Y));
				return new CGRect( (p.X - d.Width ) * (nfloat)ss, 
						   (p.Y - d.Height) * (nfloat)ss, 
						    b.Width  * (nfloat)ss, 
						    b.Height * (nfloat)ss);
			}
			set {
				layer_Bounds = new CGRect(0,0, 
						           value.Width  / (nfloat)ss, 
						           value.Height / (nfloat)ss);
				layer_Position = new CGPoint((value.X + value.Width  * (nfloat)real_AnchorPoint.X) / (nfloat)ss, 
								 (value.Y + value.Height * (nfloat)real_AnchorPoint.Y) / (nfloat)ss);
			}
		}
		
		public static void ShowPlatform()
		{
			Log.imsg("SPHERE PLATFORM: IOS");
		}
		
		public bool faster_draw = false;
		public GLAtlas matlas_really;
		public TILE_SPLIT split;
		public GLMesh tied_parent=null;
		public List<GLMesh> tied_children=null;
		/// <summary>
		/// The argument is not read; the upload runs only while mesh_dirty is set, so repeated
		/// calls after one upload do nothing until the flag is set again.
		/// </summary>
		public void mesh_upload(bool test)
		{
			if (!mesh_dirty) return;
			mesh_upload();
			mesh_dirty=false;
		}
		
		/// <summary>
		/// Releases the texture unless it is marked never_remove; setting the field to null
		/// afterwards keeps a later call from releasing it twice.
		/// </summary>
		public void gl_done()
		{			
			if ((texture != null) && !texture.never_remove) {
				texture.gl_done();
				texture = null;
			}
			// In faster_draw mode mesh_upload creates only the shared and index buffers, so only
			// those are deleted on that branch; every handle is reset to 0 so a later mesh_upload
			// creates fresh buffers.
			if (sharedVbo > 0) {
				GL.DeleteBuffers(1, ref sharedVbo);
				sharedVbo = 0;
			}  else {
				if (textureVbo > 0) {
					GL.DeleteBuffers(1, ref textureVbo);
					textureVbo = 0;
				}
				if (vertexVbo > 0) {
					GL.DeleteBuffers(1, ref vertexVbo);
					vertexVbo = 0;
				}
				if (animateStartVbo > 0) {
					GL.DeleteBuffers(1, ref animateStartVbo);
					animateStartVbo = 0;
				}
				if (animateTypeVbo > 0) {
					GL.DeleteBuffers(1, ref animateTypeVbo);
					animateTypeVbo = 0;
				}
				if (offsetVbo > 0) {
					GL.DeleteBuffers(1, ref offsetVbo);
					offsetVbo = 0;
				}
			}
			// The index buffer exists in both modes, so it is deleted outside the branch.
			if (indexVbo > 0) {
				GL.DeleteBuffers(1, ref indexVbo);
				indexVbo = 0;
			}

			// Tiled chart meshes also pass their outer tile level to TiledChartMesh.tile_unload
			// when their GL resources go.
			if (this is TiledChartMesh) {
				var cm0 = this as TiledChartMesh;
				TiledChartMesh.tile_unload(cm0.outer.tile_level);
			}
		}
		
		public void shrink()
		{
		}
		
		//
		// render mesh using shader with texture
		//
		public void draw(FrameInfo frameInfo)
		{
			// A custom_render delegate, when set, fully replaces the normal render call and
			// receives this mesh and the frame data.
			if (custom_render != null) {
				custom_render(this,frameInfo);
			} else {
				render(frameInfo);
			}
		}

		/// <summary>
		/// The GL enum values are cached in statics; GLDET_UnsignedInt is cast from All because the
		/// indices are uploaded as 32-bit uint.
		/// </summary>
		private static VertexAttribPointerType GLVAPT_Float = VertexAttribPointerType.Float;
		private static BeginMode GLBM_Triangles   = BeginMode.Triangles;
		private static BeginMode GLBM_TriangleStrip   = BeginMode.TriangleStrip;
		private static BeginMode GLBM_Lines        = BeginMode.Lines;
		private static BeginMode GLBM_LineStrip        = BeginMode.LineStrip;
		private static TextureUnit GLTU_Texture1  = TextureUnit.Texture1;
		private static TextureTarget GLTT_Texture2D = TextureTarget.Texture2D;
		private static BufferTarget GLBT_ArrayBuffer = BufferTarget.ArrayBuffer;
		private static BufferTarget GLBT_ElementArrayBuffer = BufferTarget.ElementArrayBuffer;
		private static BufferUsage GLBU_StaticDraw = BufferUsage.StaticDraw;
		private static DrawElementsType GLDET_UnsignedShort = DrawElementsType.UnsignedShort;
		private static DrawElementsType GLDET_UnsignedInt = (DrawElementsType)All.UnsignedInt;

		/// <summary>
		/// The field order fixes the interleaved layout that fast_render describes with byte
		/// offsets 0, 12, 20, 24 and 28, ten floats per vertex in all.
		/// </summary>
		public struct combined_vertex {
			public Vector3 vertex;
			public Vector2 texture;
			public float aniType;
			public float aniStart;
			public Vector3 offset;
		}
		
		/// <summary>
		/// combi_sz is set by whichever mesh last ran the faster_draw upload and is used as the
		/// stride by every mesh in fast_render.
		/// </summary>
		public static bool fast_try = false;
		public static bool fast_draw = false;
		public static int combi_sz = 0;
		
		/// <summary>
		/// Sets the uniforms and enabled attributes that all following fast_render calls share;
		/// call it once before the batch and fast_complete after it.
		/// </summary>
		public void fast_prepare()
		{
			P1_UniformHandles P1 = GLRenderer.p1_uni;
			P1_AttributeHandles A = GLRenderer.p1_att;
			
			GL.Uniform4(P1.lineColor, lineColor);
			GL.LineWidth(lineWidth);
			// An Alpha of zero or below is treated as fully opaque rather than invisible.
			float alf = Alpha > 0 ? Alpha : 1;
			if (is_chart && animating)
			{
				GL.Uniform1(P1.texAlpha, viewport.animatedAlpha*alf);
				GL.Uniform1(P1.texFade, 1f);
			}
			else
				GL.Uniform1(P1.texAlpha, alf);
			
			// Depth testing is turned off for the whole batch, so draw order alone decides what
			// ends up on top.
			GL.Disable((EnableCap)All.DepthTest);
			GL.Uniform1(P1.unrotate, unrotate?1f:0f);
			GL.Uniform1(P1.useTexture, 1);
			// The sampler is set to unit 1 to match the Texture1 unit made active at the end of
			// this method, which fast_render binds each texture into.
			GL.Uniform1(P1.texture, 1);
			GL.Uniform1(P1.texFade, 0f);
			GL.Uniform1(P1.grayFade, ChartTableController.grayFade);
			
			GL.EnableVertexAttribArray(A.att_textureCoord);
			GL.EnableVertexAttribArray(A.att_position);
			GL.EnableVertexAttribArray(A.att_animateType);
			GL.EnableVertexAttribArray(A.att_animateStart);
			GL.EnableVertexAttribArray(A.att_offset);
			
			GL.ActiveTexture(GLTU_Texture1);
		}
		/// <summary>
		/// Draws one mesh with the state set by fast_prepare; it needs mesh_upload to have filled
		/// the buffers and indexCount.
		/// </summary>
		public void fast_render(FrameInfo frameInfo)
		{
			P1_UniformHandles P1 = GLRenderer.p1_uni;
			P1_AttributeHandles A = GLRenderer.p1_att;
			
			// A mesh without a texture is skipped and only a console message is written.
			if (texture == null) 
			{
				Console.WriteLine("NOT READY");
				return;
			}
			{			
				GL.BindTexture(GLTT_Texture2D, texture.glid());
				if (sharedVbo > 0)
				{
					int szComb = combi_sz;
					int szVec3 = Vector3.SizeInBytes;
					int szVec2 = Vector2.SizeInBytes;
					int szflt = 4;
					
					GL.BindBuffer(GLBT_ArrayBuffer, sharedVbo);			
					// Every attribute reads from the one interleaved buffer with the
					// combined_vertex stride; the offsets are float counts times 4: texture after
					// 3 floats, animation type after 5, start after 6, offset after 7.
					GL.VertexAttribPointer(A.att_position, 3, GLVAPT_Float, false, szComb, 0);
					GL.VertexAttribPointer(A.att_textureCoord, 2, GLVAPT_Float, false, szComb, szflt*(3+0));
					GL.VertexAttribPointer(A.att_animateType, 1, GLVAPT_Float, false, szComb, szflt*(3+2));
					GL.VertexAttribPointer(A.att_animateStart, 1, GLVAPT_Float, false, szComb, szflt*(3+3));
					GL.VertexAttribPointer(A.att_offset, 3, GLVAPT_Float, false, szComb, szflt*(3+4));
				}
				else
				{
					// In separate-buffer mode each attribute gets its own tightly packed buffer,
					// so the stride and offset are both 0.
					GL.BindBuffer(GLBT_ArrayBuffer, vertexVbo);			
					GL.VertexAttribPointer(A.att_position, 3, GLVAPT_Float, false, 0, IntPtr.Zero);
					GL.BindBuffer(GLBT_ArrayBuffer, textureVbo);
					GL.VertexAttribPointer(A.att_textureCoord, 2, GLVAPT_Float, false, 0, IntPtr.Zero);
					GL.BindBuffer(GLBT_ArrayBuffer, animateTypeVbo);
					GL.VertexAttribPointer(A.att_animateType, 1, GLVAPT_Float, false, 0, IntPtr.Zero);		
					GL.BindBuffer(GLBT_ArrayBuffer, animateStartVbo);
					GL.VertexAttribPointer(A.att_animateStart, 1, GLVAPT_Float, false, 0, IntPtr.Zero);
					GL.BindBuffer(GLBT_ArrayBuffer, offsetVbo);
					GL.VertexAttribPointer(A.att_offset, 3, GLVAPT_Float, false, 0, IntPtr.Zero);		
				}
				
				GL.BindBuffer(GLBT_ElementArrayBuffer, indexVbo);
				// Indices are read as 32-bit unsigned ints, matching the uint list uploaded by
				// mesh_upload and upload_indices.
				GL.DrawElements(GLtoGLBM(gl_type), indexCount, GLDET_UnsignedInt, IntPtr.Zero);
				log_draw(indexCount, gl_type);
			}
		}
		/// <summary>
		/// Undoes fast_prepare: it unbinds both buffer targets, disables the five attributes and
		/// turns the texture flag off for later draws.
		/// </summary>
		public void fast_complete()
		{
			P1_UniformHandles P1 = GLRenderer.p1_uni;
			P1_AttributeHandles A = GLRenderer.p1_att;
			
			GL.BindBuffer(GLBT_ArrayBuffer, 0);
			GL.BindBuffer(GLBT_ElementArrayBuffer, 0);
			
			GL.DisableVertexAttribArray(A.att_position);
			GL.DisableVertexAttribArray(A.att_offset);
			GL.DisableVertexAttribArray(A.att_animateType);
			GL.DisableVertexAttribArray(A.att_animateStart);
			GL.DisableVertexAttribArray(A.att_textureCoord);
			GL.Uniform1(P1.useTexture, 0);
		}
		
		/// <summary>
		/// Counts draw calls and primitives in GLRenderer: 6 strip indices count as 4 triangles, 6
		/// triangle indices as 2, 6 line indices as 3 lines and 6 line-strip indices as 5 lines.
		/// </summary>
		void log_draw(int count, GL_TYPE type)
		{
			GLRenderer.draw_calls++;
			if (type == GL_TYPE.GL_TRIANGLE_STRIP)
			{
				GLRenderer.draw_tri += count-2;
				if (this.type == MeshType.CHART_TILE || this.type == MeshType.EARTH_TILE)
					GLRenderer.draw_tile_calls++;
			}
			else if (type == GL_TYPE.GL_TRIANGLES)
				GLRenderer.draw_tri += count/3;
			else if (type == GL_TYPE.GL_LINES)
				GLRenderer.draw_lin += count/2;
			else if (type == GL_TYPE.GL_LINE_STRIP)
				GLRenderer.draw_lin += count-1;
			else 
				Log.imsg ("UNLOGGED");
		}
		
		
		/// <summary>
		/// Maps the mesh's gl_type field to a GL begin mode, falling back to Triangles for any
		/// other value.
		/// </summary>
		BeginMode GLtoGLBM(GL_TYPE type)
		{
			// While the scene's line_mode is on, every mesh is drawn as a line strip whatever its
			// own type.
			if (SceneController.line_mode) return GLBM_LineStrip;
			BeginMode bm;
			switch (gl_type) {
				case GL_TYPE.GL_TRIANGLES:      bm = GLBM_Triangles;    break;
				case GL_TYPE.GL_TRIANGLE_STRIP: bm = GLBM_TriangleStrip;break;
				case GL_TYPE.GL_LINES:          bm = GLBM_Lines;        break;
				case GL_TYPE.GL_LINE_STRIP:     bm = GLBM_LineStrip;    break;
				default:                        bm = GLBM_Triangles;    break;
			}
			return bm;
		}
		/// <summary>
		/// Gives a line mode for outlining geometry: triangles become lines, strips become line
		/// strips and anything else stays triangles.
		/// </summary>
		BeginMode GLtoGLBM_mesh(GL_TYPE type)
		{
			BeginMode bm;
			switch (gl_type) {
				case GL_TYPE.GL_TRIANGLES:      bm = GLBM_Lines;    break;
				case GL_TYPE.GL_TRIANGLE_STRIP: bm = GLBM_LineStrip;break;
				default:                        bm = GLBM_Triangles;    break;
			}
			return bm;
		}
		
		/// <summary>
		/// Moves the texture from the old mesh to this one; clearing it on the old mesh keeps its
		/// gl_done from releasing a texture that is still in use.
		/// </summary>
		public virtual void reuse_drawable(GLMesh old)
		{
			this.texture = old.texture;
			old.texture = null;
		}
		
		/// <summary>
		/// Creates the GL buffers on the first call, then copies the current lists into them and
		/// unbinds both targets; later calls reuse the same buffers.
		/// </summary>
		public void mesh_upload()
		{
			// This local hides the field: line meshes get no animation buffers, and the counting
			// below then gives them two fewer buffers.
			bool use_texture = gl_type != GL_TYPE.GL_LINES;
			bool use_offset = true;
			
			//
			// draw handles
			//   setup vertex handle
			//          handle
			//          indices handle
			//
			if ((vertexVbo == 0) && (sharedVbo == 0)) {
				
				//
				// allocate gl vertex array
				//
				uint[] buffers = new uint[10];
				// Counts buffers to generate: a triangle mesh with indices needs 2+1+2+1 = 6
				// (vertex, texture, offset, two animation, index), and a line mesh with indices
				// needs 4.
				int n = 2; // position/offset
				if (use_offset) n ++;
				if (use_texture) n += 2; // texture/indicies
				if (use_indices) n ++;
				
				// faster_draw packs everything into one interleaved buffer, so only the shared
				// buffer and the index buffer are needed.
				if (faster_draw) n = 2; // share/indicies
				
				GL.GenBuffers(n, buffers);
				int z = 0;
				if (faster_draw) {
					sharedVbo = buffers[z++];
				}
				else {
					// With mem_bf set, no vertex or texture buffer handle is assigned, so the
					// uploads below skip those two buffers.
					if (!mem_bf) {
						vertexVbo = buffers[z++];
						textureVbo = buffers[z++];
					}
					if (use_offset)
						offsetVbo = buffers[z++];
					if (use_texture) {
						animateTypeVbo = buffers[z++];
						animateStartVbo = buffers[z++];
					}
				}
				if (use_indices)
					indexVbo = buffers[z++];
			}
			// Builds one combined_vertex per vertex; texpts, and offsets when not empty, are read
			// at the same index, so they need at least as many entries as vertices.
			if (faster_draw) {
				GL.BindBuffer(GLBT_ArrayBuffer, sharedVbo);
				List<combined_vertex> src = new List<combined_vertex>();
				foreach(var v in vertices) {
					var s = new combined_vertex();
					s.vertex = new Vector3((float)(v.X),(float)(v.Y),(float)(v.Z));
					s.texture = texpts[src.Count];
					s.aniType = animation_type;
					// Animation type 1 stamps the start as the current time since
					// GLRenderer.start_time, type 2 adds 5 to that, and any other type uses 0.
					if (animation_type == 1)
						s.aniStart = (float)(FenneRo.clib.mtime() - GLRenderer.start_time);
					else if (animation_type == 2)
						s.aniStart = (float)(FenneRo.clib.mtime() - GLRenderer.start_time+5);
					else
						s.aniStart = 0;
					if (offsets.Count > 0)
						s.offset   = offsets[src.Count];
					else
						s.offset   = new Vector3(0,0,0);
					src.Add(s);

				}
				// The marshalled struct size gives both the byte count uploaded here and the
				// stride fast_render uses.
				combi_sz = System.Runtime.InteropServices.Marshal.SizeOf(typeof(combined_vertex));
				GL.BufferData<combined_vertex>(BufferTarget.ArrayBuffer, new IntPtr(src.Count * combi_sz), src.ToArray(), BufferUsage.StaticDraw);
			} else {
				//
				// setup gl vertex
				//
				if (vertexVbo > 0) {
					// Vertices are narrowed from double to float before upload, and vertexCount is
					// updated to match.
					GL.BindBuffer(GLBT_ArrayBuffer, vertexVbo);
					List<Vector3> src = new List<Vector3>();
					foreach(var v in vertices) {
						src.Add(new Vector3((float) (v.X), (float) (v.Y), (float)(v.Z)));
					}
					GL.BufferData<Vector3>(BufferTarget.ArrayBuffer, new IntPtr(src.Count * Vector3.SizeInBytes), src.ToArray(), BufferUsage.StaticDraw);
					vertexCount = vertices.Count;
				}		
				if (textureVbo > 0) {
					GL.BindBuffer(GLBT_ArrayBuffer, textureVbo);
					GL.BufferData<Vector2>(BufferTarget.ArrayBuffer, new IntPtr(texpts.Count * Vector2.SizeInBytes), texpts.ToArray(), BufferUsage.StaticDraw);			
				}
				if (animateStartVbo > 0) {
					List<float> animateVec = new List<float>();
					List<float> animStart  = new List<float>();
					foreach(var v in vertices) {
						animateVec.Add(animation_type);
						if (animation_type == 1)
							animStart.Add((float)(FenneRo.clib.mtime()-GLRenderer.start_time));
						else if (animation_type == 2)
							animStart.Add((float)(FenneRo.clib.mtime()-GLRenderer.start_time+5));
						else
							animStart.Add(0);
					}
					GL.BindBuffer(GLBT_ArrayBuffer, animateTypeVbo);
					GL.BufferData<float>(BufferTarget.ArrayBuffer, new IntPtr(animateVec.Count*4), animateVec.ToArray(), BufferUsage.StaticDraw);
					GL.BindBuffer(GLBT_ArrayBuffer, animateStartVbo);
					GL.BufferData<float>(BufferTarget.ArrayBuffer, new IntPtr(animStart.Count*4), animStart.ToArray(), BufferUsage.StaticDraw);
				}
				if (offsetVbo > 0) {
					GL.BindBuffer(GLBT_ArrayBuffer, offsetVbo);
					// With no offsets given, a zero offset is appended for each vertex; the list
					// keeps them, so later uploads find it already filled.
					if (offsets.Count == 0) { // default no offset
						foreach(var v in vertices) {
							offsets.Add(new Vector3(0,0,0));
						}
					}
					GL.BufferData<Vector3>(BufferTarget.ArrayBuffer, new IntPtr(offsets.Count*Vector3.SizeInBytes), offsets.ToArray(), BufferUsage.StaticDraw);
				}
			}
			//
			// index vbo
			//
			if (indexVbo > 0) {
				GL.BindBuffer(GLBT_ElementArrayBuffer, indexVbo);
				GL.BufferData<uint>(BufferTarget.ElementArrayBuffer, new IntPtr(indices.Count * 4), indices.ToArray(), BufferUsage.StaticDraw);
				indexCount = indices.Count;
			}
			GL.BindBuffer(GLBT_ArrayBuffer, 0);
			GL.BindBuffer(GLBT_ElementArrayBuffer, 0);

			// Both counts are taken from the lists even when no matching buffer exists, and
			// indexCount is what fast_render draws.
			vertexCount = vertices.Count;
			indexCount = indices.Count;
		}

		/// <summary>
		/// Replaces the offset buffer contents without changing the offsets list; it does nothing
		/// when no offset buffer was created.
		/// </summary>
		public void upload_offsets(List<Vector3> updated_offsets)
		{
			if (offsetVbo == 0) return;

			GL.BindBuffer(GLBT_ArrayBuffer, offsetVbo);
			GL.BufferData<Vector3>(BufferTarget.ArrayBuffer, new IntPtr(updated_offsets.Count*Vector3.SizeInBytes), updated_offsets.ToArray(), BufferUsage.StaticDraw);
			GL.BindBuffer(GLBT_ArrayBuffer, 0);
		}
		
		public void upload_indices(int n)
		{
			if (indexVbo == 0) return;
			// The count is capped at the list length, so asking for 10 with 6 indices uploads 6.
			if (n > indices.Count) n = indices.Count;
			GL.BindBuffer(GLBT_ElementArrayBuffer, indexVbo);
			// Only the first n indices are copied from the start of the array, and indexCount
			// becomes n, so fast_render draws just that prefix.
			GL.BufferData<uint>(BufferTarget.ElementArrayBuffer, new IntPtr(n * 4), indices.ToArray(), BufferUsage.StaticDraw);
			indexCount = n;
			GL.BindBuffer(GLBT_ElementArrayBuffer, 0);
		}
		
		/// <summary>
		/// The translation is multiplied on after the existing transform, so repeated calls add up:
		/// two calls with (1,0,0) move by 2.
		/// </summary>
		public void set_xyz(Vector3d loc)
		{
			var vpos = new Vector3((float)(loc.X), 
						       (float)(loc.Y), 
						       (float)(loc.Z));
			this.object_position = this.object_position * Matrix4.CreateTranslation(vpos);
		}
		
		/// <summary>
		/// Also cumulative and applied after earlier steps: set_xyz(1,0,0) then set_scale(2) puts
		/// the model origin at (2,0,0).
		/// </summary>
		public void set_scale(float scale)
		{
			this.object_position = this.object_position * Matrix4.Scale(new Vector3(scale,scale,scale));
		}
		
		/// <summary>
		/// Creates a new offset buffer from the current offsets list and leaves it bound to the
		/// array target.
		/// </summary>
		void OffsetGLBind()
		{
			uint[] buffers = new uint[1];
			GL.GenBuffers(1, buffers);
			this.offsetVbo = buffers[0];
			
			GL.BindBuffer(GLBT_ArrayBuffer, offsetVbo);
			GL.BufferData<Vector3>(BufferTarget.ArrayBuffer, new IntPtr(offsets.Count * Vector3.SizeInBytes), offsets.ToArray(), BufferUsage.StaticDraw);
		}		

		/// <summary>
		/// Only sets the hidden flag on each mesh; no GL resources are released.
		/// </summary>
		public static void hide_drawables(List<GLMesh> drawables)
		{
			foreach (GLMesh D in drawables) 
				D.hidden = true;
		}

		/// <summary>
		/// Starts a 500 ms fade-in window and stores the action to run when it ends.
		/// </summary>
		public void animate_show(Action action)
		{
			animating = true;
			animate_start = DateTime.Now;
			animate_end = DateTime.Now.AddMilliseconds(500);
			animate_in = true;
			animate_complete = action;
		}
		/// <summary>
		/// Same as animate_show but lasts 300 ms and marks an outgoing animation, clearing
		/// animate_in.
		/// </summary>
		public void animate_hide(Action action)
		{
			animate_in = false;
			animating = true;
			animate_start = DateTime.Now;
			animate_end = DateTime.Now.AddMilliseconds(300);
			animate_out = true;
			animate_complete = action;
		}
		/// <summary>
		/// Rewrites both animation buffers in place with type 2 and the current time as the start;
		/// it needs those buffers to exist.
		/// </summary>
		public void animate_hide2()
		{
			animation_type = 2;
			List<float> animateVec = new List<float>();
			List<float> animStart = new List<float>();
			// Sized from vertexCount as set by the last mesh_upload, not from the current vertices
			// list.
			for (int i=0; i<vertexCount; i++) {
				animateVec.Add(animation_type);
				animStart.Add((float)(FenneRo.clib.mtime()-GLRenderer.start_time));
			}
			GL.BindBuffer(GLBT_ArrayBuffer, animateTypeVbo);
			GL.BufferData<float>(BufferTarget.ArrayBuffer, new IntPtr(animateVec.Count*4), animateVec.ToArray(), BufferUsage.StaticDraw);
			GL.BindBuffer(GLBT_ArrayBuffer, animateStartVbo);
			GL.BufferData<float>(BufferTarget.ArrayBuffer, new IntPtr(animStart.Count*4), animStart.ToArray(), BufferUsage.StaticDraw);
		}
		
		/// <summary>
		/// Keeps the mesh aligned after the viewport size changes; the first call only records the
		/// size, and a call with an unchanged size returns at once.
		/// </summary>
		public void apply_autorotation(ivec2 view_port)
		{
			if (parent_old == view_port) return;
			if (parent_old == ivec2.Empty) {
				parent_old = view_port;
				return;
			}
			// Left and right together centre the mesh horizontally in the new width; right alone
			// shifts it by the change in width, so 320 to 480 moves it 160 to the right.
			if ((align_mask & AlignMaskLeft) > 0 && (align_mask & AlignMaskRight) > 0) {
				real_Position.X = (float)(((nfloat)view_port.width - this.layer_Bounds.Width) / 2);
			} else if ((align_mask & AlignMaskRight) > 0) {
				real_Position.X += view_port.width - parent_old.width;
			} else if ((align_mask & AlignMaskLeft) > 0) {
			} else {
			}
			
			// A bottom alignment shifts the position down by the change in height; otherwise the
			// vertical position is left as it is.
			if ((align_mask & AlignMaskBottom) > 0) {
				real_Position.Y += view_port.height - parent_old.height;
			} else if ((align_mask | AlignMaskTop) > 0) {
			}
			// Recording the new size makes the next call measure its change from this one.
			parent_old = view_port;			
		}
	}
}
