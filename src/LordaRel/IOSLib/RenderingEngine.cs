/*
 * Declares a renderer with an Initialize step, a PreRender step and a Render pass over a list of
 * meshes.
 */
using System.Collections.Generic;

using OpenTK;

using CoreGraphics;
using Foundation;
using ObjCRuntime;
using UIKit;
using CoreAnimation;

using OBLADOR;

namespace LordaRel.IOSLib
{
	public interface RenderingEngine
	{
		void Initialize();
		void PreRender();
		void Render(List<GLMesh> drawables);
	}
}
