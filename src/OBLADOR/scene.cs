/*
 * Renders each queued item once per frame through XGL, offset by the current SceneView pan, and
 * records each frame's duration. The texture is loaded asynchronously on first use, and frames
 * draw nothing until it is ready.
 */
using System.Collections.Generic;

using System.Diagnostics;
using OpenTK;
using LordaRel.XP;
using MainSpace;

namespace OBLADOR
{
	/// <summary>
	/// Grid position that is added to the pan offset when the item is drawn.
	/// </summary>
	internal class MView
	{
		public int qx, qy;
		public MView(int x, int y)
		{
			this.qx = x;
			this.qy = y;
		}
	}

	public class Scene
	{
		private float rtri, rquad;
		private List<MView> things;
		private uint renderedTexture;
		private Texture texture;
		private int textureId;
		/// <summary>
		/// Prevents a second texture load from starting while one is pending.
		/// </summary>
		private bool queued;

		int dx = 0, dy = 0;

		private Stopwatch timer = new Stopwatch ();

		public Scene()
		{
			things = new List<MView> ();
			things.Add (new MView (0, 0));
		}

		public void ResizeGLScene(int width, int height)
		{				
			XGL.ResizeGLScene (width, height);
		}

		/// <summary>
		/// Frame time is logged in Stopwatch ticks.
		/// </summary>
		public bool DrawGLScene()
		{
			timer.Restart ();

			XGL.FrameBegin ();

			foreach (var th in things)
				render_thing (th.qx, th.qy);

			XGL.FrameEnd ();

			Perf.stat_log ("frameDuration", timer.ElapsedTicks);

			return true;
		}

		/// <summary>
		/// While textureId is 0, it starts at most one load and draws nothing. The first callback
		/// loads the texture and the second clears queued.
		/// </summary>
		private void render_thing(int qx, int qy)
		{
			if (this.textureId == 0) {
				if (queued)
					return;

				queued = true;
				Dispatch.Async ((bg) => {
					var texPath = XEnv.PathForResource ("Earth2.jpg");
					this.texture = new OBLADOR.Texture (texPath);
					this.textureId = texture.TextureName;
				}, (fg) => {
					queued = false;
				});
				return;
			}

			// The current pan offset is copied on every draw.
			dx = SceneView.dx;
			dy = SceneView.dy;
			XGL.render_something (this.textureId, qx + dx, qy + dy);
		}
	}
}
