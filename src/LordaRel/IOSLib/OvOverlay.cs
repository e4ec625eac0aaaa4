/*
 * Builds a surface mesh over a map region chosen by source and textures it with a weather image,
 * which texture_mesh fetches or reads from a local file. build_mesh and texture_mesh both branch
 * on source, so source must be set before either runs. scene_add queues the mesh on the given
 * background.
 */
using System;
using UIKit;
using Foundation;
using OpenTK;

using OBLADOR;
using FenneRo.Extensions;

namespace LordaRel.IOSLib
{
	public class OvOverlay
	{
		public GLMesh mesh;
		public enum SOURCE
		{
			METVUW_NZ,
			METVUW_SWP,
			WATER_TEMP,
			STORM_SURF
		}

		public OvOverlay.SOURCE source;

		public OvOverlay ()
		{
			mesh = new GLMesh ();
			mesh.type = MeshType.OVERLAY;
			mesh.gl_type = GL_TYPE.GL_LINE_STRIP;
			mesh.gl_type = GL_TYPE.GL_TRIANGLE_STRIP;
			mesh.disable_depth = true;
			mesh.screen_projection = SceneController.screen_projection;
			source = OvOverlay.SOURCE.STORM_SURF;
			// The later assignment wins, so a new overlay starts as METVUW_NZ and keeps the mesh's
			// default source projection.
			source = OvOverlay.SOURCE.METVUW_NZ;
			if (source == OvOverlay.SOURCE.WATER_TEMP ||
			    source == OvOverlay.SOURCE.STORM_SURF)
				mesh.source_projection = SOURCE_PROJECTION.EQUIDISTANT;
		}

		public void build_mesh (bool test)
		{
			LLPointD p1, p2;
			// p1 and p2 are the region's two corners; any other source value falls back to the
			// METVUW_NZ corners.
			if (source == OvOverlay.SOURCE.METVUW_NZ) {
				p1 = new LLPointD (-21.0, 144.2);
				p2 = new LLPointD (-54.45, -164.2);
			} else if (source == OvOverlay.SOURCE.METVUW_SWP) {
				p1 = new LLPointD (18.0, 96.0);
				p2 = new LLPointD (-66.0, -137.0);
			} else if (source == OvOverlay.SOURCE.WATER_TEMP) {
				p1 = new LLPointD (34.0, 110.0);
				p2 = new LLPointD (-83.5, -64.0);
			} else if (source == OvOverlay.SOURCE.STORM_SURF) {
				p1 = new LLPointD (18.4, 132.5);    //  polar_hi_res   (Southern Hemisphere)
				p2 = new LLPointD (-87.8, -62.5);
			} else {
				p1 = new LLPointD (-21.0, 144.2);
				p2 = new LLPointD (-54.45, -164.2);
			}

			Meshing.createSurface (mesh, mesh.source_projection, mesh.screen_projection, SceneController.MESH_SPAN, SceneController.MESH_TRIANGLE_COUNT, p1, p2, new LLPointD (0.0, 0.0));
		}

		public void texture_mesh ()
		{
			UIImage im;
			if (source == OvOverlay.SOURCE.METVUW_NZ || source == OvOverlay.SOURCE.METVUW_SWP) {
				var path = MainSpace.App.data_path + "/Library/metvuw.png";
				bool use_cache = false;
				// A saved image is reused if it was written within the last 21600 seconds, six
				// hours. Otherwise a new image is fetched and saved over the old file.
				if (System.IO.File.Exists (path)) {
					var time = System.IO.File.GetLastWriteTime (path).to_unix_date ();
					if (time > OBLADOR.Lib.time () - 21600) {
						use_cache = true;
					}
				}
				if (use_cache) {
					im = UIImage.FromFile (path);
				} else {
					im = Weather.update_metvuw (source, "06");
					NSError error;
					im.AsPNG ().Save (path, true, out error);
					Console.WriteLine ("foor {0}", error);
				}
			} else if (source == OvOverlay.SOURCE.WATER_TEMP) {
				im = Weather.update_temp (source);
			} else if (source == OvOverlay.SOURCE.STORM_SURF) {
				im = Weather.update_sf (source);
			} else
				im = UIImage.FromFile ("weather.gif");

			mesh.texture = new GLTexture (im, false);
		}

		public void scene_add (Background bg)
		{
			bg.scene_change (new AddDrawableReq (mesh));
		}
	}
}
