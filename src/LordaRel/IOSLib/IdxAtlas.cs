/*
 * Packs the triangle-strip indices of several meshes into one GPU index buffer so they draw with a
 * single DrawElements call. init creates a zero-filled buffer of ATLAS_SZ 32-bit indices the first
 * time it is needed. add_mesh appends each mesh's indices after the previous ones, offset by
 * vtx_pre_items. draw_prepare binds the buffer, draw issues the call over all appended items, and
 * draw_done unbinds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;
using OpenTK.Graphics.ES20;
using OpenTK;
using Newtonsoft.Json;
using OBLADOR;
using CoreGraphics;
using LordaRel.XP;

namespace LordaRel.IOSLib
{
	public class IdxAtlas
	{
		static OpenTK.Graphics.ES20.VertexAttribPointerType GLVAPT_Float = VertexAttribPointerType.Float;
		static OpenTK.Graphics.ES20.BeginMode GLBM_Triangles = BeginMode.Triangles;
		static OpenTK.Graphics.ES20.BeginMode GLBM_TriangleStrip = BeginMode.TriangleStrip;
		static OpenTK.Graphics.ES20.BeginMode GLBM_Lines = BeginMode.Lines;
		static OpenTK.Graphics.ES20.BeginMode GLBM_LineStrip = BeginMode.LineStrip;
		static OpenTK.Graphics.ES20.TextureUnit GLTU_Texture1 = TextureUnit.Texture1;
		static OpenTK.Graphics.ES20.TextureTarget GLTT_Texture2D = TextureTarget.Texture2D;
		static OpenTK.Graphics.ES20.BufferTarget GLBT_ArrayBuffer = BufferTarget.ArrayBuffer;
		static OpenTK.Graphics.ES20.BufferTarget GLBT_ElementArrayBuffer = BufferTarget.ElementArrayBuffer;
		static OpenTK.Graphics.ES20.BufferUsage GLBU_StaticDraw = BufferUsage.StaticDraw;
		static OpenTK.Graphics.ES20.DrawElementsType GLDET_UnsignedShort = DrawElementsType.UnsignedShort;
		static OpenTK.Graphics.ES20.DrawElementsType GLDET_UnsignedInt = (DrawElementsType)All.UnsignedInt;

		/// <summary>
		/// Capacity of the index buffer in indices, so its size in bytes is ATLAS_SZ·4.
		/// </summary>
		public int ATLAS_SZ;	// indices
		public bool init_done;
		public uint idxVbo;
		public int items;
		/// <summary>
		/// Vertex offset added to every index of the next mesh added.
		/// </summary>
		public uint vtx_pre_items;

		GLMesh dummy;

		public IdxAtlas(int size)
		{
			ATLAS_SZ = size;
		}

		// called as necessary
		public void init() {
			if (init_done) return;

			// Only the first of the five slots is filled, since n is 1.
			uint[] buffer = new uint[5];
			int n = 1;
			GL.GenBuffers (n, buffer);		// need buffer ids
			int i = 0;
			idxVbo = buffer[i++];

			var arr = new List<uint>();
			for(int ii=0; ii<ATLAS_SZ; ++ii) 
				arr.Add(0);
			GL.BindBuffer (GLBT_ElementArrayBuffer, idxVbo);
			GL.BufferData (
				BufferTarget.ElementArrayBuffer, 
				new IntPtr(ATLAS_SZ*4), 
				arr.ToArray(),
				BufferUsage.StaticDraw
			);
			GL.BindBuffer ((All)BufferTarget.ElementArrayBuffer, 0);
			init_done = true;
		}

		public void add_mesh(GLMesh mesh) 
		{
			var base_vtx = vtx_pre_items;
			init();
			int pos = items;

			GL.BindBuffer (GLBT_ElementArrayBuffer, idxVbo);
			var arr = new List<uint> ();
			// After the first mesh, indices base−1 and base bridge the previous strip to this one
			// with zero-area triangles. For example, base 100 and mesh indices 0,1,2 append
			// 99,100,100,101,102.
			if (base_vtx > 0) {
				arr.Add( base_vtx-1 );
				arr.Add( base_vtx );
			}
			foreach (uint idx in mesh.indices) {
				arr.Add(base_vtx+idx);
			}
			// Writes at byte offset items·4, right after the indices already stored.
			GL.BufferSubData(BufferTarget.ElementArrayBuffer, new IntPtr (pos*4), new IntPtr (arr.Count*4), arr.ToArray());
			items += arr.Count;
			GL.BindBuffer ((All)BufferTarget.ElementArrayBuffer, 0);
		}

		public void draw_prepare(P1_UniformHandles p1_uni, P1_AttributeHandles p1_att)
		{
			GL.BindBuffer (GLBT_ElementArrayBuffer, idxVbo); //index buffer
		}

		public void draw(FrameInfo frameInfo)
		{
			// Draws every stored index as one strip of unsigned 32-bit indices, read from the
			// buffer bound by draw_prepare.
			GL.DrawElements (GLBM_TriangleStrip, items, GLDET_UnsignedInt, IntPtr.Zero);
		}

		// unbind the stuff we were using for rendering.
		public void draw_done(P1_UniformHandles p1_uni, P1_AttributeHandles p1_att)
		{
			GL.BindBuffer (GLBT_ElementArrayBuffer, 0); //index buffer
		}
	}
}
