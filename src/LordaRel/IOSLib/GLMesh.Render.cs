using OpenTK;
using OpenTK.Graphics.ES20;

using CoreGraphics;
using Foundation;
using ObjCRuntime;
using UIKit;

using LordaRel.C2D;

namespace LordaRel.IOSLib
{
	public partial class GLMesh
	{
		//
		// default draw: the mesh's buffers through the Shader3D program (GLRenderer's p1 handles),
		// indexCount indices (or vertices, without an index buffer) from start_offset
		//
		public void render(FrameInfo frameInfo)
		{
			P1_UniformHandles P1 = GLRenderer.p1_uni;
			P1_AttributeHandles A = GLRenderer.p1_att;

			if (vertexVbo == 0 && sharedVbo == 0)
				return;
			// A mesh changed since its upload (a track segment added or dropped) is uploaded again.
			mesh_upload(false);
			bool textured = texture != null;

			GL.Uniform4(P1.lineColor, lineColor);
			GL.LineWidth(lineWidth);
			// An Alpha of zero or below is treated as fully opaque. A fading chart takes its alpha
			// from the viewport animation instead of the shader's timed fade.
			float alf = Alpha > 0 ? Alpha : 1;
			if (is_chart && animating) {
				GL.Uniform1(P1.texAlpha, viewport.animatedAlpha*alf);
				GL.Uniform1(P1.texFade, 1f);
			} else {
				GL.Uniform1(P1.texAlpha, alf);
				GL.Uniform1(P1.texFade, 0f);
			}
			GL.Uniform1(P1.grayFade, is_chart ? ChartTableController.grayFade : 0f);
			GL.Uniform1(P1.unrotate, unrotate?1f:0f);
			if (disable_depth)
				GL.Disable(EnableCap.DepthTest);
			else
				GL.Enable(EnableCap.DepthTest);

			GL.ActiveTexture(GLTU_Texture1);
			if (textured) {
				GL.BindTexture(GLTT_Texture2D, texture.glid());
				GL.Uniform1(P1.texture, 1);
			}
			GL.Uniform1(P1.useTexture, textured ? 1 : 0);

			int count = indexCount;
			if (sharedVbo > 0) {
				// A faster_draw mesh (chart tiles): fast_render draws its interleaved buffer whole,
				// or skips it while its texture is not loaded.
				GL.EnableVertexAttribArray(A.att_position);
				GL.EnableVertexAttribArray(A.att_textureCoord);
				GL.EnableVertexAttribArray(A.att_animateType);
				GL.EnableVertexAttribArray(A.att_animateStart);
				GL.EnableVertexAttribArray(A.att_offset);
				fast_render(frameInfo);
			} else {
				// A buffer the mesh does not have leaves its attribute at the constant 0.
				attrib_bind(A.att_position, vertexVbo, 3);
				attrib_bind(A.att_textureCoord, textured && texpts.Count > 0 ? textureVbo : 0, 2);
				attrib_bind(A.att_offset, offsetVbo, 3);
				attrib_bind(A.att_animateType, animateTypeVbo, 1);
				attrib_bind(A.att_animateStart, animateStartVbo, 1);
				if (indexVbo > 0) {
					GL.BindBuffer(GLBT_ElementArrayBuffer, indexVbo);
					GL.DrawElements(GLtoGLBM(gl_type), count, GLDET_UnsignedInt, new System.IntPtr(start_offset*4));
				} else {
					if (indices.Count == 0)
						count = vertexCount;
					GL.DrawArrays(GLtoGLBM(gl_type), start_offset, count);
				}
				log_draw(count, gl_type);
			}

			// The triangles' edges in lineColor (SceneController.display_triangles).
			if (also_draw_mesh && (textured || sharedVbo == 0)) {
				GL.Uniform1(P1.useTexture, 0);
				if (indexVbo > 0)
					GL.DrawElements(GLtoGLBM_mesh(gl_type), count, GLDET_UnsignedInt, new System.IntPtr(start_offset*4));
				else
					GL.DrawArrays(GLtoGLBM_mesh(gl_type), start_offset, count);
			}
			fast_complete();
		}

		static void attrib_bind(int att, uint vbo, int size)
		{
			if (vbo == 0) {
				GL.DisableVertexAttribArray(att);
				return;
			}
			GL.BindBuffer(GLBT_ArrayBuffer, vbo);
			GL.VertexAttribPointer(att, size, GLVAPT_Float, false, 0, System.IntPtr.Zero);
			GL.EnableVertexAttribArray(att);
		}
	}
}
