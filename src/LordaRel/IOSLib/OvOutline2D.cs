/*
 * Draws a closed rectangle as a line strip from x 0 to 4 and y −1 to 1. In Mercator mode the
 * rectangle is blue, and its y limits are TiledEarth.MERC_MAX converted and divided by 90.
 */
using System;

using OpenTK;

using LordaRel.XP;

namespace LordaRel.IOSLib
{
	public class OvOutline2D
	{
		public GLMesh mesh;
		public bool mercator;
		public enum Type
		{
			RECT,
			SPHERE,
			POLYGON
		};

		public OvOutline2D (bool mercator)
		{
			mesh = new GLMesh ();
			mesh.gl_type = GL_TYPE.GL_LINE_STRIP;
			mesh.show_buildup = true;
			mesh.lineColor = new Vector4 (0.5f, 1.0f, 0.5f, 1.0f);
			mesh.lineWidth = 2;
			mesh.screen_projection = SCREEN_PROJECTION.MERCATOR;
			this.mercator = mercator;
		}

		public void build_mesh (bool test)
		{
			double top = 1.0;
			double bottom = -1.0;
			if (mercator) {
				top = MathGeo.lat_equid_to_mercator (TiledEarth.MERC_MAX, TiledEarth.MERC_MAX) / 90.0;
				bottom = MathGeo.lat_equid_to_mercator (-TiledEarth.MERC_MAX, TiledEarth.MERC_MAX) / 90.0;
				mesh.lineColor = new Vector4 (0.5f, 0.5f, 1.0f, 1.0f);
			}

			// Five x, y pairs, with the last repeating the first so the strip closes.
			var pts = new double[] { 0, top, 4, top, 4, bottom, 0, bottom, 0, top };
			Meshing.create2D (mesh, SEGMENT_TYPE.OUTLINE_2D, pts);

		}
	}
}
